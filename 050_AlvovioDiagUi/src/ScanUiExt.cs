using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// A product's extension of the scan page, made from a product UI assembly by Load: it builds
    /// its view (CreateUi, which adds it to AppUi.Current.ScanUiExtList) and keeps its settings.
    /// </summary>
    public abstract class ScanUiExt
    {
        public ProductWrite ProductWrite { get; set; }
        public List<CategoryType> UiCategories { get; set; }
        public object UiViewModel { get; set; }
        public DebugUiExt DebugUiExt { get; set; }

        public virtual string DisplayName { get { return ProductWrite.DisplayName; } }
        public virtual string ShortName { get { return ProductWrite.ShortName; } }
        public virtual ProductStatus Status { get { return ProductWrite.Status; } }

        public abstract void CreateUi();
        public abstract void UiSettingsClear();
        public abstract void UiSettingsSave();
        public abstract void UiSettingsRestore();
        public abstract void SetTranslation(string iso, DbLang dbLang);

        /// <summary>
        /// Makes the extension typeName of the assembly file assemblyName (beside the program) for
        /// the product and the scan categories chosen, and has it build its view.
        /// </summary>
        public static void Load(string assemblyName, string typeName, ProductWrite product, IEnumerable<CategoryType> categories)
        {
            Assembly assembly = VerifiedAssembly.LoadFrom(Path.Combine(App.Current.ExecutionDir, assemblyName));
            ScanUiExt ext = (ScanUiExt)Activator.CreateInstance(assembly.GetType(typeName, true), true);
            ext.ProductWrite = product;
            ext.UiCategories = new List<CategoryType>(categories);
            ext.CreateUi();
        }
    }
}
