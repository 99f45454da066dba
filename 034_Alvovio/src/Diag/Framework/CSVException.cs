using System;

namespace Alvovio.Diag.Framework
{
   /// <summary>A CSV row that CSVReader cannot parse.</summary>
   public class CSVException : Exception
   {
      public CSVException(string message) : base(message)
      {
      }
   }
}
