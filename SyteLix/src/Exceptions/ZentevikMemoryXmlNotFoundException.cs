/*
 * A subtype of SoftwareFileNotFoundException, built with no inner exception.
 */
using System.IO;

namespace SyteLix.Exceptions
{
    public class ZentevikMemoryXmlNotFoundException : SoftwareFileNotFoundException
    {
        public ZentevikMemoryXmlNotFoundException(FileInfo memoryXmlFile) : base(memoryXmlFile, null)
        {

        }
    }
}
