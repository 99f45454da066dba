/*
 * Maps a FieldType column kind to the .NET type that holds its values, with several kinds sharing
 * one type: for example, fint32, fintegerPrimaryKey and frowid all map to int.
 */
using System;

namespace Alvovio.Diag.Framework
{
    public static class ExtensionMethods
    {
        public static Type ToCSharpType(this FieldType field_type)
        {
            switch (field_type)
            {
                case FieldType.fblob:
                    return typeof(byte[]);
                case FieldType.fbool:
                    return typeof(Boolean);
                case FieldType.fdatetime:
                case FieldType.ftimestamp:
                    return typeof(DateTime);
                case FieldType.fint32:
                case FieldType.fintegerPrimaryKey:
                case FieldType.frowid:
                    return typeof(int);
                case FieldType.fint64:
                    return typeof(Int64);
                case FieldType.ffloat:
                    return typeof(double);
                // Kinds not listed above, fstring among them, map to String.
                default:
                    return typeof(String);
            }
        }
    }

}
