using System.Xaml;


using Alvovio.Diag.Framework.Language;
using Alvovio.Help;
using Alvovio.Diag.Database;



namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// ProactiveScript class, same to Script class for now
    /// </summary>
    public class ProactiveScript : Script
    {
    }
}
