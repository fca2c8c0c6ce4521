/*
 * Turns a JSON array of leg objects into compact, unindented XML text.
 */
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace FT.GenericBL
{
    public static class GenericMethods
    {
        /// <summary>&lt;LegDetails&gt;&lt;Leg&gt;…&lt;/Leg&gt;&lt;/LegDetails&gt;: one Leg per element, one child per JSON property.</summary>
        public static string CreateBrokerageXML(JArray legDetails)
        {
            // Array items that are not objects are skipped; each property value is cast to string,
            // so Quantity 10 becomes <Quantity>10</Quantity>.
            return new XElement("LegDetails", legDetails.Children<JObject>().Select(leg =>
                new XElement("Leg", leg.Properties().Select(property => new XElement(property.Name, (string)property.Value)))))
                .ToString(SaveOptions.DisableFormatting);
        }
    }
}
