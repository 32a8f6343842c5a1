/*
 * Wraps a string-to-double dictionary, created empty, with no other behaviour.
 */
using System.Collections.Generic;

namespace ESSaverBase
{
    internal class XmlUsages
    {
        public Dictionary<string, double> UsagesPerProcess = new Dictionary<string, double>();

        public XmlUsages()
        {
        }
    }
}
