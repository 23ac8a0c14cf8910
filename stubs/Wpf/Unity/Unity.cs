// Stand-in for Microsoft.Practices.Unity and its Configuration, which no registry serves in these
// namespaces. Only the members that NetTerminal Plus uses, doing the real work of a small
// dependency-injection container: the "unity" configuration section maps interfaces to types per
// named container, and Resolve builds the mapped type through its longest constructor, taking
// parameters from the overrides by name or resolving them from the container.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Practices.Unity
{
    public abstract class ResolverOverride
    {
    }

    /// <summary>Constructor parameter values by parameter name.</summary>
    public class ParameterOverrides : ResolverOverride, IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Add(string parameterName, object value)
        {
            values[parameterName] = value;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class UnityContainer
    {
        private readonly Dictionary<Type, Type> mappings = new Dictionary<Type, Type>();

        public UnityContainer RegisterType(Type from, Type to)
        {
            mappings[from] = to;
            return this;
        }

        public T Resolve<T>(params ResolverOverride[] overrides)
        {
            return (T)Resolve(typeof(T), overrides);
        }

        public object Resolve(Type type, params ResolverOverride[] overrides)
        {
            Type target;
            if (!mappings.TryGetValue(type, out target)) target = type;
            if (target.IsInterface || target.IsAbstract)
            {
                throw new InvalidOperationException("No type is registered for " + type.FullName);
            }
            Dictionary<string, object> values = overrides.OfType<ParameterOverrides>().SelectMany(o => o).ToDictionary(p => p.Key, p => p.Value);
            ConstructorInfo constructor = target.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            object[] arguments = constructor.GetParameters()
                .Select(p => values.ContainsKey(p.Name) ? values[p.Name] : Resolve(p.ParameterType))
                .ToArray();
            return constructor.Invoke(arguments);
        }
    }
}

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>
    /// The "unity" section: containers by name, each with type elements whose "type" is mapped to
    /// "mapTo", both written as assembly-qualified type names.
    /// </summary>
    public class UnityConfigurationSection : ConfigurationSection
    {
        private readonly Dictionary<string, List<Tuple<string, string>>> containers = new Dictionary<string, List<Tuple<string, string>>>();

        protected override void DeserializeSection(XmlReader reader)
        {
            XElement section = XElement.Load(reader);
            foreach (XElement container in section.Descendants("container"))
            {
                string name = (string)container.Attribute("name") ?? string.Empty;
                containers[name] = container.Descendants("type")
                    .Select(t => Tuple.Create((string)t.Attribute("type"), (string)t.Attribute("mapTo")))
                    .ToList();
            }
        }

        public void Configure(UnityContainer container, string containerName)
        {
            List<Tuple<string, string>> types;
            if (!containers.TryGetValue(containerName, out types))
            {
                throw new ConfigurationErrorsException("The unity section has no container named " + containerName);
            }
            foreach (Tuple<string, string> mapping in types)
            {
                container.RegisterType(Type.GetType(mapping.Item1, true), Type.GetType(mapping.Item2 ?? mapping.Item1, true));
            }
        }
    }
}
