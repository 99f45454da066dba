/*
 * Marker attribute with no members that may be applied only to properties.
 */
using System;

namespace Alvovio.Diag.Reporting
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ReportAddColumns : Attribute
    {
    }
}
