/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
using System.Windows.Documents;
using System.Windows;
using System.Windows.Markup;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Framework.Block
{
    class BlockRegKey
    {

        public BlockRegKey()
        {

        }

    }
}
