using System;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Marks a view model whose members are reached through reflection (the bindings and the
    /// Localize pass of its base); a marker only, it carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class OverridesUsingReflectionAttribute : Attribute
    {
    }
}
