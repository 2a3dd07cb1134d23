/*
 * Stand-in for WMI (System.Management) on machines without Windows. It answers
 * "SELECT * FROM <class>" from a plain XML file that describes the machine: one element per
 * instance, named after its class, whose attributes are its properties, for example
 *   <machine><Win32_ComputerSystem Model="AERO 15-X9" /></machine>
 * The file is named by the environment variable WMI_MACHINE_FILE. Only the members the
 * launcher calls are here.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management
{
    public class ManagementNamedValueCollection
    {
    }

    public class EnumerationOptions
    {
        public EnumerationOptions(ManagementNamedValueCollection context, TimeSpan timeout, int blockSize, bool rewindable, bool returnImmediatley, bool useAmendedQualifiers, bool ensureLocatable, bool prototypeOnly, bool directRead, bool enumerateDeep)
        {
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementObject
    {
        private readonly XmlElement instance;

        internal ManagementObject(XmlElement instance)
        {
            this.instance = instance;
        }

        /// <summary>
        /// A property the instance does not carry reads as null, as an unset WMI property does.
        /// Names are matched without regard to case, as WMI matches them.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                foreach (XmlAttribute attribute in instance.Attributes)
                {
                    if (string.Equals(attribute.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                        return attribute.Value;
                }
                return null;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
        private readonly string queryString;

        public ManagementObjectSearcher(string scope, string queryString, EnumerationOptions options)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Select.Match(queryString);
            if (!match.Success)
                throw new ManagementException("Invalid query");

            string file = Environment.GetEnvironmentVariable("WMI_MACHINE_FILE");
            if (string.IsNullOrEmpty(file))
                throw new ManagementException("WMI_MACHINE_FILE names no machine description");

            XmlDocument machine = new XmlDocument();
            machine.Load(file);
            List<ManagementObject> found = new List<ManagementObject>();
            foreach (XmlNode node in machine.DocumentElement.ChildNodes)
            {
                if (node is XmlElement && string.Equals(node.Name, match.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                    found.Add(new ManagementObject((XmlElement)node));
            }
            return new ManagementObjectCollection(found);
        }
    }
}
