using System;

namespace Alvovio.Diag.Smr
{
    /// <summary>
    /// Marks a DbVar name with the database that keeps it (SpeStatus: Db.Main). Nothing reads it
    /// at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TextModuleAttribute : Attribute
    {
        public TextModuleAttribute(string db)
        {
        }
    }
}
