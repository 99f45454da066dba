using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{ 
    /// <summary>
    /// Static helpers that read key=value lines from a file on disk or from a text file stored in
    /// the db. Every lookup swallows exceptions and returns null, or an empty or partial
    /// dictionary.
    /// </summary>
    public class ConfigFileInfo
    {
        /// <summary>
        /// Lookup the configuration item value in config file based on file name and specfied propery name and Start characters of lin.
        /// Return null if not found.
        /// </summary>
        /// <param name="FileName"> Configuration file.Path and the file name.</param>
        /// <param name="PropertyName">The property name to look for</param>
        /// <param name="lineStartChars">The starting sting of line.</param>
        /// <returns> Property value as a string if found, else null.</returns>
        public static string LookupPropertyWithValidLineStartingChars(string FileName, string PropertyName, string lineStartChars)
        {
            // lineStartChars may be null, because concatenating null with PropertyName yields
            // PropertyName alone.
            if (string.IsNullOrEmpty(FileName) || string.IsNullOrEmpty(PropertyName))
            {
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(FileName))
                {
                    // Peek returns -1 at end of stream, so the loop stops there.
                    while (reader.Peek() >= 0)
                    {
                        string line = reader.ReadLine();
                        // This is a prefix match only, so "Port" also matches "PortRange=5". The
                        // first matching line ends the search, whether or not it has a value.
                        if (line != null && line.StartsWith(lineStartChars + PropertyName)
                                          && line.Contains("="))
                        {
                            int startpos = line.IndexOf('=');
                            if (startpos > 0 || line.Length < startpos + 1)
                            {
                                // The value is everything after the first '=', untrimmed, e.g.
                                // "Port=80=1" gives "80=1".
                                return line.Substring(startpos + 1);
                            }

                            return null;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Lookup the configuration item value in config file based on file name and specfied propery name and Start characters of lin.
        /// Return null if not found.
        /// </summary>
        /// <param name="FileName"> Configuration file.Path and the file name.</param>
        /// <param name="PropertyName">The property name to look for</param>
        /// <param name="lineStartChars">The starting sting of line.</param>
        /// <param name="breakChars">The delimiter chars</param>
        /// <returns> Property value as a string if found, else null.</returns>
        public static string LookupPropertyWithValidLineStartingChars(string FileName, string PropertyName, string lineStartChars, string breakChars)
        {
            if (string.IsNullOrEmpty(FileName) || string.IsNullOrEmpty(PropertyName))
            {
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(FileName))
                {
                    while (reader.Peek() >= 0)
                    {
                        string line = reader.ReadLine();
                        // A null breakChars makes Contains throw, and the catch below turns that
                        // into null.
                        if (line != null && line.StartsWith(lineStartChars + PropertyName)
                                          && line.Contains(breakChars))
                        {
                            int startpos = line.IndexOf(breakChars);
                            if (startpos > 0 || line.Length < startpos + 1)
                            {
                                // Unlike the '=' overload, the value is trimmed, e.g. "Port: 80"
                                // with ':' gives "80".
                                return line.Substring(startpos + 1).Trim();
                            }

                            return null;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Lookup the configuration item value in config file based on file name and specfied propery name.
        /// Return null if not found.
        /// </summary>
        /// <param name="FileName"> Configuration file.Path and the file name.</param>
        /// <param name="PropertyName">The property name to look for</param>
        /// <returns> Property value as a string if found, else null.</returns>
        public static string LookupProperty(string FileName, string PropertyName)
        {
            if (string.IsNullOrEmpty(FileName) || string.IsNullOrEmpty(PropertyName))
            {
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(FileName))
                {
                    while (reader.Peek() >= 0)
                    {
                        string line = reader.ReadLine();
                        // The text before the first '=' must equal PropertyName after trimming, so
                        // "Port = 80" matches "Port" but "PortRange=5" does not.
                        if (line != null && line.StartsWith(PropertyName) && line.IndexOf('=') >= 0
                                          && line.Substring(0, line.IndexOf('=')).Trim().Equals(PropertyName))
                        {
                            int startpos = line.IndexOf('=');
                            if (startpos > 0 || line.Length < startpos + 1)
                            {
                                // The value is not trimmed, so "Port = 80" gives " 80".
                                return line.Substring(startpos + 1);
                            }

                            return null;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Lookup the configuration item value in config file based on DB file Id in FileTable table and specfied propery name.
        /// Return null if not found.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="FileId"> ID in the FileTable table.</param>
        /// <param name="PropertyName">The property name to look for</param>
        /// <returns> Property value as a string if found, else null.</returns>
        public static string LookupProperty(Db db, long FileId, string PropertyName)
        {            
            // db and FileId are not checked here. A failure to fetch the file is swallowed and
            // gives null.
            if (string.IsNullOrEmpty(PropertyName))
            {
                return null;
            }

            try
            {
                var fileContent = TextFileCollector.GetFile(db, FileId, FormatType.PlainText);
                // "\r\n" is listed before "\n" so that CRLF lines don't keep a trailing '\r'.
                // Empty lines are dropped.
                string[] splitLines = fileContent.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var objLine in splitLines)
                {
                    if (!string.IsNullOrEmpty(objLine) && objLine.StartsWith(PropertyName) && objLine.Contains("="))
                    {
                      // A limit of 2 keeps any further '=' in the value. The key is compared
                      // untrimmed, so "Port =80" does not match "Port".
                      var  splitVariable = objLine.Split(new char[] { '=' }, 2);
                        if(splitVariable[0].Equals(PropertyName))
                        {
                            // Escapes are undone, e.g. "C\:\\temp" gives "C:\temp".
                            return splitVariable[1].Replace(@"\:", ":").Replace(@"\\", @"\");
                        }
                    }
                }

             }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Lookup all configuration item and value in config file based on file name and specfied start sequence.
        /// Return empty dict if not found.
        /// </summary>
        /// <param name="FileName"> Configuration file.Path and file name</param>
        /// <param name="CommectStartSequence"> the sequence of comment start such as ";", "#"</param>
        /// <returns> Dict type contains eligible items if found, else empty dict.</returns>
        public static Dictionary<string, string> LookupPropertyAll(string FileName, string CommectStartSequence)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            // A null comment sequence defaults to ";". An empty string would make StartsWith
            // always true, so every line would be skipped.
            if(CommectStartSequence == null)
            {
                CommectStartSequence = ";";
            }

            if (string.IsNullOrEmpty(FileName))
            {
                return attributes;
            }

            if(!File.Exists(FileName))
            {
                return attributes;
            }
            // An exception partway through reading returns the entries gathered so far.
            try
            {
                using (StreamReader reader = new StreamReader(FileName))
                {                 
                    while (reader.Peek() >= 0)
                    {
                        string line = reader.ReadLine();
                        if (line != null)
                        {
                            // Keys and values are untrimmed, and for a duplicate key the first
                            // occurrence wins.
                            if (!line.StartsWith(CommectStartSequence) && line.Contains("="))
                            {
                                string[] splitVariable = line.Split(new char[] { '=' }, 2);
                                if (!attributes.ContainsKey(splitVariable[0]))
                                {
                                    attributes.Add(splitVariable[0], splitVariable[1]);
                                }

                            }
                            
                        }                        
                    }
                }
            }
            catch (Exception)
            {
            }

            return attributes;
        }


        /// <summary>
        /// Lookup all configuration item and value in config file based on DB file Id in FileTable table and specfied start sequence.
        /// Return empty dict if not found, null if the FileId is 0 or there is no db.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="FileId"> ID in the FileTable table.</param>
        /// <param name="CommectStartSequence"> the sequence of comment start such as ";", "#".</param>
        /// <returns> Dict type contains eligible items if found, else empty dict.</returns>
        public static Dictionary<string, string> LookupAll(Db db, long FileId, string CommectStartSequence)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            if (CommectStartSequence == null)
            {
                CommectStartSequence = ";";
            }

            // This returns null, not an empty dictionary, for FileId 0 or no db, so callers must
            // handle both results.
            if ((0 == FileId) || (null == db))
            {
                return null;
            }                  

            try
            {
                var fileContent = TextFileCollector.GetFile(db, FileId, FormatType.PlainText);
                string[] splitLines = fileContent.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var objLine in splitLines)
                {
                    // Same rules as LookupPropertyAll: untrimmed keys, first duplicate wins, and a
                    // failure returns a partial dictionary.
                    if (!string.IsNullOrEmpty(objLine) && !objLine.StartsWith(CommectStartSequence) && objLine.Contains("="))
                    {
                        string[] splitVariable = objLine.Split(new char[] { '=' }, 2);
                        if (!attributes.ContainsKey(splitVariable[0]))
                        {
                            attributes.Add(splitVariable[0], splitVariable[1]);
                        }

                    }
                }
            }
            catch (Exception)
            {
            }

            return attributes;
        }
    }

}
