using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Uploads a file to the support FTP server (the setting SupportFtpServer, else the server the
    /// upload pages name) through FtpWebRequest: into the folder of the case number when one is
    /// given, else into the root. A transfer-folder (MFT) upload signs in with the MFT account and
    /// goes into the folder of MftCaseNumber. Progress goes to the worker as a percentage with the
    /// fraction done (a double) as its state; the worker's cancel ends the upload.
    /// </summary>
    public class SupportFtpUploader
    {
        public enum UploadProtocol
        {
            Ftp,
            Sftp
        }

        private const string DefaultServer = "ftp.uploads.example";
        private const int BufferSize = 64 * 1024;
        private readonly BackgroundWorker _Worker;

        public SupportFtpUploader(BackgroundWorker worker)
        {
            _Worker = worker;
            ServerDomainName = ConfigurationManager.AppSettings["SupportFtpServer"] ?? DefaultServer;
            Protocol = UploadProtocol.Ftp;
        }

        public UploadProtocol Protocol { get; private set; }
        public string ServerDomainName { get; private set; }

        public bool IsEvidenceUpload { get; set; }
        public bool UploadForConsumer { get; set; }
        public bool IsMftUpload { get; set; }
        public string MftUsername { get; set; }
        public ISecureString MftPassword { get; set; }
        public string MftCaseNumber { get; set; }

        /// <summary>The server refused the sign-in (FTP reply 530).</summary>
        public bool IsLoginFailed { get; private set; }
        /// <summary>The address of the uploaded file.</summary>
        public string Location { get; private set; }
        public byte[] HashMD5 { get; private set; }
        public byte[] HashSHA256 { get; private set; }
        /// <summary>Why the upload failed; null when it did not.</summary>
        public string Message { get; private set; }

        /// <summary>The address a file goes to: the case's folder when there is a case number, else the root.</summary>
        public Uri TargetUri(string file, string caseNumber)
        {
            string folder = string.IsNullOrEmpty(caseNumber) ? string.Empty : Uri.EscapeDataString(caseNumber) + "/";
            return new Uri(string.Format("ftp://{0}/{1}{2}", ServerDomainName, folder, Uri.EscapeDataString(Path.GetFileName(file))));
        }

        /// <summary>
        /// Uploads file with credential (anonymous when null) into the folder of caseNumber. Returns
        /// Ok when the file was sent whole, Canceled on the worker's cancel, FtpError when the server
        /// refused, Exception on any other failure.
        /// </summary>
        public UploadStatus UploadFileToSupport(string file, NetworkCredential credential, string caseNumber, bool isCloud)
        {
            IsLoginFailed = false;
            Location = null;
            Message = null;
            HashMD5 = HashSHA256 = null;
            if (IsMftUpload)
            {
                caseNumber = MftCaseNumber;
                credential = new NetworkCredential(MftUsername, MftPassword == null ? string.Empty : MftPassword.GetStringInsecure());
            }
            UploadStatus status;
            try
            {
                Uri target = TargetUri(file, caseNumber);
                if (!string.IsNullOrEmpty(caseNumber))
                    MakeCaseFolder(target, credential);
                status = Upload(file, target, credential);
                if (status == UploadStatus.Ok)
                    Location = target.ToString();
            }
            catch (WebException ex)
            {
                var response = ex.Response as FtpWebResponse;
                IsLoginFailed = response != null && response.StatusCode == FtpStatusCode.NotLoggedIn;
                Message = response != null ? response.StatusDescription.Trim() : ex.Message;
                status = UploadStatus.FtpError;
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                status = UploadStatus.Exception;
            }
            SupportFtpUploadEventPublisher.SendEvent(this, new SupportFtpUploadEventArgs { FileName = file, Status = status, Message = Message });
            return status;
        }

        /// <summary>The cases of the MFT account: its folders named with eight digits.</summary>
        public List<CaseNumberInfo> GetMftCaseNumbers(string username, ISecureString password)
        {
            var request = Request(new Uri(string.Format("ftp://{0}/", ServerDomainName)), new NetworkCredential(username, password == null ? string.Empty : password.GetStringInsecure()));
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            var dirs = new List<string>();
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                for (string line; (line = reader.ReadLine()) != null; )
                    dirs.Add(line.Trim().TrimEnd('/'));
            }
            return CaseNumberInfo.CreateFromMftDir(CaseNumberInfo.SourceType.SyvenorMft, dirs);
        }

        private UploadStatus Upload(string file, Uri target, NetworkCredential credential)
        {
            var request = Request(target, credential);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            using (var md5 = MD5.Create())
            using (var sha256 = SHA256.Create())
            using (var input = File.OpenRead(file))
            {
                request.ContentLength = input.Length;
                var buffer = new byte[BufferSize];
                long sent = 0;
                using (var output = request.GetRequestStream())
                {
                    for (int read; (read = input.Read(buffer, 0, buffer.Length)) > 0; )
                    {
                        if (_Worker != null && _Worker.CancellationPending)
                        {
                            request.Abort();
                            return UploadStatus.Canceled;
                        }
                        output.Write(buffer, 0, read);
                        md5.TransformBlock(buffer, 0, read, null, 0);
                        sha256.TransformBlock(buffer, 0, read, null, 0);
                        sent += read;
                        double done = input.Length == 0 ? 1.0 : (double) sent / input.Length;
                        if (_Worker != null && _Worker.WorkerReportsProgress)
                            _Worker.ReportProgress((int) (done * 100), (double?) done);
                    }
                }
                using (request.GetResponse())
                {
                }
                md5.TransformFinalBlock(buffer, 0, 0);
                sha256.TransformFinalBlock(buffer, 0, 0);
                HashMD5 = md5.Hash;
                HashSHA256 = sha256.Hash;
            }
            return UploadStatus.Ok;
        }

        /// <summary>Makes the case's folder; a folder that is already there is no failure.</summary>
        private void MakeCaseFolder(Uri target, NetworkCredential credential)
        {
            var request = Request(new Uri(target, "."), credential);
            request.Method = WebRequestMethods.Ftp.MakeDirectory;
            try
            {
                using (request.GetResponse())
                {
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response as FtpWebResponse;
                if (response == null || response.StatusCode != FtpStatusCode.ActionNotTakenFileUnavailable)
                    throw;
            }
        }

        private static FtpWebRequest Request(Uri uri, NetworkCredential credential)
        {
            var request = (FtpWebRequest) WebRequest.Create(uri);
            // FTP does not go through the HTTP proxy that the program's settings may name.
            request.Proxy = null;
            request.UseBinary = true;
            if (credential != null)
                request.Credentials = credential;
            return request;
        }
    }
}
