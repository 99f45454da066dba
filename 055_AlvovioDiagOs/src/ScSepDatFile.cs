using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;

using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using OsApi = Alvovio.Help.OsApi;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
   using DB = Alvovio.Diag.Framework.Db;

   //-----------------------------------------------------------------------------------------------
   //| ScSepDatFile
   //-
   public class ScSepDatFile : ScTextFile
   {
      #region DLL Imports
      [DllImport("StLibC.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
      private static extern int DecryptSepDatFile([MarshalAs(UnmanagedType.LPWStr)] String FileName, byte[] outData, int maxSize);

      // Needed for non-XP OS's because of a dependency only available on hidden OS's like Vista and Win2008.
      [DllImport("StLibC2.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
      private static extern int DecryptSepDatFile2([MarshalAs(UnmanagedType.LPWStr)] String FileName, byte[] outData, int maxSize);

      #endregion

      #region Commands

      //-- Xslt
      //-
      public Xslt XsltTransform
      {
         private get;
         set;
      }

      //-- Xslt
      //-
      public enum Xslt
      {
         None,
         MetaData,
         Protection,
         Sdi,
         SerDef,
         SerState,
         SyLink
      }

      /// <summary>
      /// sep.dat files are encrypted, Decrypt will record a decrypt transform that holds the decrypted contents.
      /// </summary>
      internal void Decrypt(IFileInfoCollector file_collector, ScriptCmd scriptCmd)
      {
         // A FileUID of zero means the base collector recorded no file, so there is nothing to
         // decrypt.
         if (FileUID != 0)
         {
            IFileInfo file_info = FileInfo.Lookup(scriptCmd.Db, FileUID);

            // Transforms hang off the contents record, so without collected contents there is
            // nowhere to store the decrypted bytes.
            if (file_info.ContentsID != 0)
            {
               byte[] data = GetSepDat(scriptCmd.Db, _ExpandedPaths[0].Path);

               // Any result of four bytes or fewer is treated as a failed decrypt and stored as a
               // null transform, so later readers still find a Decrypt entry rather than a missing
               // one.
               if (data == null || data.Length <= 4)
               {
                  FileInfoCollector.AddTextFileTransform(scriptCmd.Db, file_info.ContentsID, TextFileTransform.Transform.Decrypt, null);
               }
               else
               {
                  FileInfoCollector.AddTextFileTransform(scriptCmd.Db, file_info.ContentsID, TextFileTransform.Transform.Decrypt, data);
               }
            }
         }
      }

      /// <summary>
      /// The other ScSepDatFile workhorse. This takes the sep.dat file and applies an xslt transformation to 
      /// what is collected before the next transform. When called, this will not only use that transformed file,
      /// but store it in the database as another collected file.
      /// </summary>
      /// <param name="scriptCmd">Script info passed along to store ScSyLink and ScSepDatFile files.</param>
      internal void ApplyXsltTransform(ScriptCmd scriptCmd)
      {
         String outputXml = string.Empty;

         if (XsltTransform != Xslt.None)
         {
            try
            {
               //-- Get the safe version to open the file with the .NET XmlDocument.
               //-
               try
               {
                  // This reads the Decrypt transform recorded earlier, so for SyLink files, which
                  // skip Decrypt in CollectFile, this call can throw and the method returns
                  // quietly.
                  outputXml = TextFileCollector.GetFile(scriptCmd.Db, FileUID, TextFileTransform.Transform.Decrypt, FormatType.Safe);
               }
               catch (TextFileTransformFailedException)
               {
                  return;
               }
               catch (FileInfo.FileException)
               {
                  return;
               }

               //-- Create the xmldoc and xslt
               //-
               XmlDocument xmlDoc = XmlDoc.CreateXmlDocument(outputXml);
               XslCompiledTransform xslTransform = null;

               // Compiled stylesheets are cached in a static dictionary keyed by Xslt, so each
               // stylesheet is loaded and compiled once per process.
               if (!_Transforms.TryGetValue(XsltTransform, out xslTransform))
               {
                  XmlDocument xslTransformDoc;
                  Assembly assem = Assembly.GetExecutingAssembly();
                  ObjectName objName = new ObjectName(this);

                  xslTransformDoc = new XmlDocument();
                  xslTransformDoc = SdResource.GetXmlDocument(assem, objName.NameSpace + ".Collect.EP", GetXsltName());

                  String xt = xslTransformDoc.OuterXml;
                  StringReader sr = new StringReader(xt);
                  XmlReader xtReader = XmlReader.Create(sr);

                  xslTransform = new XslCompiledTransform();
                  xslTransform.Load(xtReader);

                  _Transforms[XsltTransform] = xslTransform;
               }

               //-- Transform the xml doc with a new settings with the outXml option.
               //-
               StringBuilder strBuilder = new StringBuilder();
               // The writer takes the stylesheet's own output settings, so the output method and
               // encoding declared in the xsl decide how the result is written.
               XmlWriter textWriter = XmlWriter.Create(strBuilder, xslTransform.OutputSettings);
               xslTransform.Transform(xmlDoc, textWriter);
               textWriter.Close();

               byte[] byteArray;
               Blob.EncodingType encodingType;
               // The byte encoding must match what the writer declared: "Unicode" is the
               // EncodingName of UTF-16 little endian, stored as WStr; every other encoding is
               // stored as UTF-8.
               if(textWriter.Settings.Encoding.EncodingName.Equals("Unicode"))
               {
                   encodingType = Blob.EncodingType.WStr;
                   byteArray = Encoding.Unicode.GetBytes(strBuilder.ToString());
               }
               else
               {
                   encodingType = Blob.EncodingType.UTF8;
                   byteArray = Encoding.UTF8.GetBytes(strBuilder.ToString());
               }


               //-- Add the file and all the info the Append needs to execute it correctly.
               //-
               MemoryStream ms = new MemoryStream(byteArray);
               AddHtml(scriptCmd.Db, ms, encodingType);
            }
            catch (System.Exception ex)
            {
               // Any failure while loading, compiling or running a stylesheet is only logged, so
               // one bad file does not stop the rest of the collection.
               ex.ReportTo(ReportException.To.Log, scriptCmd.Db);
            }
         }
      }

      //-- GetXsltName
      //-
      private string GetXsltName()
      {
         switch (XsltTransform)
         {
            case Xslt.MetaData:
               return "SEP11_metadata_dat.xsl";
            case Xslt.Protection:
               return "SEP11_Protection_dat.xsl";
            case Xslt.Sdi:
               return "SEP11_Sdi_dat.xsl";
            case Xslt.SerDef:
               return "SEP11_Serdef_dat.xsl";
            case Xslt.SerState:
               return "SEP11_SerState_dat.xsl";
            case Xslt.SyLink:
               return "Sylink_Viewer.xsl";
         }
         // Reached only for Xslt.None, which ApplyXsltTransform never passes here.
         return String.Empty;
      }
      #endregion

      #region Decryption

      /// <summary>
      /// Get the sep.dat contents from a file that is encrypted.
      /// </summary>
      /// <param name="db">The database used to expand the client folder.</param>
      /// <param name="path">
      /// The file that was transferred from the target machine to be processed.
      /// </param>
      private byte[] GetSepDat(Db db, string path)
      {
         //-- Put a 'isolate.ini' file in the execution dir. 
         //--
         //-- DecryptSepDatFile() depends on it, not sure why.
         //--
         //--------------------------------------------------------

         int i = DecryptSepDatFileEx(db, path, null, 0);
         // The first call passes a null buffer and a size of zero to learn the needed size, and
         // the second call fills a buffer of exactly that size.
         byte[] outData = new byte[i];

         i = DecryptSepDatFileEx(db, path, outData, outData.Length);

         // A positive return from the filling call is read as failure and yields an empty array,
         // which Decrypt then stores as a null transform.
         if (i > 0)
         {
            return new byte[0];
         }

         return outData;
      }

      private int DecryptSepDatFileEx(Db db, string fileName, byte[] outData, int maxSize)
      {
         // On XP RTM the first library is used; on every other OS the second library is used, and
         // it needs isolate.ini in the execution folder first.
         if (!OsApi.IsNotXpRTM())
         {
            return DecryptSepDatFile(fileName, outData, maxSize);
         }
         else
         {
            CopyIsolateIni(db);
            return DecryptSepDatFile2(fileName, outData, maxSize);
         }
      }

      private void CopyIsolateIni(Db db)
      {
         string iniFilePath = System.IO.Path.Combine(App.Current.ExecutionDir, "isolate.ini");
         // The ini is copied only when absent, so a copy already in the execution folder is never
         // overwritten.
         if (!File.Exists(iniFilePath))
         {
            string isolateIniFile = Expand.Value(db, ExpandBy.Value, "%EPClient.Folder.BaseDir%\\isolate.ini");
            try
            {
               // A failed copy is ignored; the decrypt call below is still made and reports its
               // own result.
               File.Copy(isolateIniFile, iniFilePath);
            }
            catch
            {
            }
         }
      }
      #endregion

      #region Create / Init

      //-- Compiled transforms, cached per Xslt
      //-
      static private Dictionary<Xslt, XslCompiledTransform> _Transforms = new Dictionary<Xslt, XslCompiledTransform>();
 
      //--- CollectFile
      //-
      protected override bool CollectFile(ScriptCmd scriptCmd, IFileInfoCollector collector, long uid)
      {
         if (!base.CollectFile(scriptCmd, collector, uid))
         {
            return false;
         }

         // The uid is added for the length of the decrypt and transform steps and removed again
         // right after.
         ItemUIDs.Add(uid); //-- For Append.txt and such

         // SyLink files are not decrypted before the transform.
         if (XsltTransform != Xslt.SyLink)
         {
            Decrypt(collector, scriptCmd);
         }

         App.Current.ProgressSubItem.UpdateOperation(LtStringEx.Translate("GetApplyingXSLTTransform_LT", null, null));
         if (ProgressController != null)
         {
            ProgressController.OperationLTID = "GetApplyingXSLTTransform_LT";
         }

         // This must run after Decrypt, because it reads the Decrypt transform that Decrypt
         // stores.
         ApplyXsltTransform(scriptCmd);
         ItemUIDs.Remove(uid); //-- And we're done processing, so remove our temp value.

         return true;
      }
      /// <summary>
      /// An empty constructor for all ScSepDatFile.
      /// </summary>
      public ScSepDatFile()
      {
         XsltTransform = Xslt.None;
      }

      public ScSepDatFile(SystemView systemView, ExpandBy expandBy, String name, String file, Xslt xslt)
      {
         SystemView = systemView;
         ExpandBy = expandBy;
         Path = file;
         XsltTransform = xslt;
      }

      #endregion
   }//-- ScSepDatFile

   //-----------------------------------------------------------------------------------------------
   //| ScSepDatFiles
   //-
   public class ScSepDatFiles : ScTextFiles<ScSepDatFile>
   {
      #region Create / Init
      public ScSepDatFiles()
      {
      }

      public ScSepDatFiles(ScSepDatFile scSepDatFiles)
      {
         Items.Add(scSepDatFiles);
      }
      #endregion
   }//-- ScSepDatFiles
}//-- namespace
