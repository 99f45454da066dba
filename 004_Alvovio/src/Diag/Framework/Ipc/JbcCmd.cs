using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Alvovio.Diag.Framework.Ipc
{
    /// <summary>
    /// Runs SQL through a JDBC driver in a Java process: each command starts the product's java with the
    /// driver's jars and JbcCmd.class (built into the program's folder from JbcCmd.java) on its class path,
    /// writes the settings and the SQL to its input and reads the answer from its output: one line per
    /// row, values separated by tabs, the first line the column names. Timeouts are in milliseconds.
    /// </summary>
    public class JbcCmd
    {
        private const string JavaClass = "JbcCmd";
        private readonly JdbcSettingsDotNet _Settings;
        private readonly string _Java;

        public JbcCmd(JdbcSettingsDotNet settings)
        {
            _Settings = settings;
            _Java = File.Exists(settings.Java) ? settings.Java : settings.Java + ".exe";
            if (!File.Exists(_Java))
                throw new FileNotFoundException("Java executable not found", settings.Java);
        }

        public DataTable ExecuteRows(string sql, int timeout)
        {
            var table = new DataTable();
            string output = Run("rows", sql, timeout);
            if (output.Length == 0)
                return table;
            string[] lines = output.Substring(0, output.Length - (output.EndsWith("\n") ? 1 : 0)).Split('\n');
            foreach (var name in lines[0].Split('\t'))
                table.Columns.Add(Unescape(name) as string);
            for (int i = 1; i < lines.Length; i++)
                table.Rows.Add(Array.ConvertAll(lines[i].Split('\t'), Unescape));
            return table;
        }

        /// <summary>The first column of the first row; empty when there is none or it is null.</summary>
        public string ExecuteScalar(string sql, int timeout)
        {
            return (Unescape(Run("scalar", sql, timeout).TrimEnd('\n')) as string) ?? string.Empty;
        }

        private string Run(string mode, string sql, int timeout)
        {
            string here = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string jars = (_Settings.Jars ?? string.Empty).TrimEnd(Path.PathSeparator);
            var info = new ProcessStartInfo(_Java, string.Format("-cp \"{0}{1}{2}\" {3}", jars, Path.PathSeparator, here, JavaClass))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };
            using (var process = Process.Start(info))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> error = process.StandardError.ReadToEndAsync();
                var jdbc = _Settings.JdbcSettings;
                try
                {
                    using (var input = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false)))
                    {
                        input.NewLine = "\n";
                        foreach (var line in new[] { jdbc.Driver, jdbc.Url, jdbc.Username, jdbc.Password, mode, sql })
                            input.WriteLine(line ?? string.Empty);
                    }
                }
                catch (IOException)
                {
                    // Java ended before reading its input (it did not start the class): its error
                    // output tells why.
                }
                if (!process.WaitForExit(timeout))
                {
                    process.Kill();
                    throw new TimeoutException(string.Format("The JDBC command did not end within {0} ms", timeout));
                }
                if (process.ExitCode != 0)
                    throw new Exception(error.Result.Trim());
                return output.Result.Replace("\r\n", "\n");
            }
        }

        /// <summary>\N is null; \t, \n, \r and \\ stand for a tab, a line feed, a carriage return and a backslash.</summary>
        private static object Unescape(string value)
        {
            if (value == "\\N")
                return DBNull.Value;
            var text = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '\\' && i + 1 < value.Length)
                {
                    c = value[++i];
                    c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
                }
                text.Append(c);
            }
            return text.ToString();
        }
    }
}
