/*
 * Keeps one shared UI properties object: the static constructor builds an instance, and the
 * constructor registers that instance as the base class's Current.
 */
using System.IO.IsolatedStorage;
using System.Windows;

namespace Alvovio.Help.Ui3
{
  class UiProperties : Help.UiProperties
  {
    private static readonly UiProperties _Instance;

    static UiProperties()
    {
      _Instance = new UiProperties();
    }

    internal UiProperties()
    {
      Help.UiProperties.Current = this;
    }

    public static UiProperties Current { get { return _Instance; } }

    public override void Create ()
    {
    }
  }
}
