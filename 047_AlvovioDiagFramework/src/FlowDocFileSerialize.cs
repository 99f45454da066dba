/*
 * Copies only the file name from a FlowDocFileView; the empty constructor lets XmlSerializer
 * create instances.
 */
using System.Xml.Serialization;

namespace Alvovio.Diag.Framework
{
    public class FlowDocFileSerialize
    {
        public FlowDocFileSerialize()
        { }

        public FlowDocFileSerialize(FlowDocFileView flowDocFileView)
        {
            FileName = flowDocFileView.FileName;
        }

        public string FileName { get; set; }
    }
}
