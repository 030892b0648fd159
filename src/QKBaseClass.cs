/*
 * Abstract base that gives data classes a dictionary holding their raw key/value data.
 */
using System.Collections.Generic;

namespace ZALDATIA
{
    public abstract class QKBaseClass
    {
        public Dictionary<string, object> OriginalData { get; set; }
    }
}
