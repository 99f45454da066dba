/*
 * Looks up the handler type mapped to a PsElement's runtime type through a TypeFactory, and lets
 * that handler modify the DocX document.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Novacode;
using Alvovio.Help.Factory;

namespace Alvovio.Diag.Ui.Net4
{
   class PsElementFactory
   {
      internal static void ModifyItem( DocX docX, PsElement psElement )
      {
         // An element whose type has no mapping, or whose mapped object is not an IDocX, is
         // skipped.
         var mod = _WordDocCreateTypes.ReturnMapped( psElement.GetType() ) as IDocX;
         if ( null == mod )
            return;
         mod.Modify( docX, psElement );
      }

      static readonly List<KeyValuePair<Type, Type>> _TypeMappings = new List<KeyValuePair<Type, Type>>() {
         new KeyValuePair<Type, Type>( typeof(PsSqlTable), typeof( DocXTable ) )
      };
      /// <summary>
      /// Static initializers run in text order, so _TypeMappings must stay declared above this
      /// line.
      /// </summary>
      static readonly TypeFactory _WordDocCreateTypes = new TypeFactory( _TypeMappings );
   }
}
