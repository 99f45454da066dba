/*
 * Detects a server product by its version file. Server<T> holds the product and implements
 * InstallStatus, and ServerLinux<T> supplies the fixed Linux directories and exposes Detect.
 * Detect joins the version-file directory with the given file name, and InstallStatus returns
 * NotPresent when the file is missing. Otherwise it stores the version read from the file on the
 * product and, only when the product has a Db, records the file's details and maps the install
 * directory under the given name.
 */
using System;
using System.IO;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os.Linux;
using Alvovio.Diag.Products;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    public abstract class Server<T> where T : ProductWrite
    {
        protected T ProductWrite { get; private set; }

        protected Server(T productWrite)
        {
            ProductWrite = productWrite;
        }

        // Common logic of Detect().
        protected ProductStatus InstallStatus(string versionFile, string installPath, string mapDirName)
        {
            // For example, Detect("monitor.ver", ...) checks for
            // /opt/AlvovioDLP/Protect/monitor.ver.
            if (File.Exists(versionFile) == false)
                return ProductStatus.NotPresent;

            ProductWrite.Version = DlpLib.GetVersionFromFile(versionFile);
            // Without a Db only the version is set, but the status is still Ok, because finding
            // the file is what counts as installed.
            if (ProductWrite.Db == null)
                return ProductStatus.Ok;

            Os.FileInfo.CollectValue(ProductWrite.Db, versionFile, SystemView.Host);
            ProductWrite.MapDir(SystemView.Host, installPath, mapDirName);

            return ProductStatus.Ok;
        }
    }

    public abstract class ServerLinux<T> : Server<T> where T : ProductWrite
    {
        private const string InstallLocation = @"/opt/AlvovioDLP";
        private const string VersionFileLocation = @"/opt/AlvovioDLP/Protect";
        protected const string LogLocation = @"/var/log/AlvovioDLP";

        // Pass a Product class that also inherits from ProductWrite
        protected ServerLinux(T productWrite) : base(productWrite) { }

        // Check for and detect Detection. Fills in product version number.
        public ProductStatus Detect(string versionFile, string mapDirName)
        {
            return InstallStatus(Path.Combine(VersionFileLocation, versionFile),
                InstallLocation,
                mapDirName);
        }
    }
}
