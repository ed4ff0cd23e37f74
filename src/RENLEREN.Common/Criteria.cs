/*
 * Models a filter expression as an ordered tree: a CriteriaObject root and nested
 * CriteriaObjectGroup nodes each hold a list of conditions (CriteriaObjectItem) and sub-groups,
 * and every entry carries the connector that joins it to the entry before it. Callers build the
 * tree with AddItem and AddGroup, which turn operand values into strings when they are added.
 * ToString on each node walks its list recursively and renders text such as a = 1 AND ( b > 2 OR c
 * != 3 ). The root converts to XML and back through Serialize and Deserialize, and the
 * System.Xml.Serialization attributes on these classes shape that XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace RENLEREN.Common
{
    #region Operators
    /// <summary>
    /// Joins an entry to the one before it; ToString never renders the connector of the first entry
    /// in a list.
    /// </summary>
    public enum CriteriaConnector
    {
        AND,
        OR,
    }

    /// <summary>
    /// Between is the only operator whose rendering uses the third operand, Value3.
    /// </summary>
    public enum CriteriaOperator
    {
        EqualTo,
        NotEqualTo,
        GreaterThan,
        GreaterOrEqualThan,
        LessThan,
        LessOrEqualThan,
        Between,
    }

    /// <summary>
    /// Item de critério (condição ou grupo) ligado ao anterior pelo Connector.
    /// </summary>
    public interface IPluggableCriteria
    {
        CriteriaConnector Connector { get; set; }
    }

    public class CriteriaHelper
    {
        /// <summary>
        /// Maps an operator to the symbol used in the rendered expression; a value outside the enum
        /// falls back to Enum.ToString, which yields its number.
        /// </summary>
        public static string GetOperatorSign(CriteriaOperator criteriaOperator)
        {
            switch (criteriaOperator)
            {
                case CriteriaOperator.EqualTo:
                    return "=";
                case CriteriaOperator.NotEqualTo:
                    return "!=";
                case CriteriaOperator.GreaterThan:
                    return ">";
                case CriteriaOperator.GreaterOrEqualThan:
                    return ">=";
                case CriteriaOperator.LessThan:
                    return "<";
                case CriteriaOperator.LessOrEqualThan:
                    return "<=";
                case CriteriaOperator.Between:
                    return "BETWEEN";
            }

            return criteriaOperator.ToString();
        }

        /// <summary>
        /// Maps an operator to a Portuguese display label, with the same Enum.ToString fallback as
        /// GetOperatorSign.
        /// </summary>
        public static string GetOperatorName(CriteriaOperator criteriaOperator)
        {
            switch (criteriaOperator)
            {
                case CriteriaOperator.EqualTo:
                    return "Igual a";
                case CriteriaOperator.NotEqualTo:
                    return "Diferente de";
                case CriteriaOperator.GreaterThan:
                    return "Maior que";
                case CriteriaOperator.GreaterOrEqualThan:
                    return "Maior ou Igual a";
                case CriteriaOperator.LessThan:
                    return "Menor que";
                case CriteriaOperator.LessOrEqualThan:
                    return "Menor ou Igual que";
                case CriteriaOperator.Between:
                    return "Entre";
            }

            return criteriaOperator.ToString();
        }
    }
    #endregion

    /// <summary>
    /// Shared list handling for the root and for groups: Items keeps entries in insertion order,
    /// and rendering and XML both follow that order.
    /// </summary>
    public abstract class CriteriaBaseArray
    {
        /// <summary>
        /// Counts AddGroup calls on this instance to build default group names.
        /// </summary>
        private int _groupCount;

        /// <summary>
        /// Items is a List&lt;object&gt; so both entry types can share one list; the two
        /// XmlArrayItem attributes name each element Group or Item according to its runtime type.
        /// </summary>
        [XmlArrayItem("Group", typeof(CriteriaObjectGroup))]
        [XmlArrayItem("Item", typeof(CriteriaObjectItem))]
        public List<object> Items { get; set; }

        /// <summary>
        /// Typed view over Items for code; XmlIgnore keeps it out of the XML so entries are not
        /// written twice.
        /// </summary>
        [XmlIgnore]
        public List<IPluggableCriteria> PluggableItems
        {
            get
            {
                if (this.Items != null)
                {
                    // Builds a new list on each read, so adding to or removing from the result
                    // does not change Items; Cast throws if Items holds an object that is not an
                    // IPluggableCriteria.
                    return this.Items.Cast<IPluggableCriteria>().ToList();
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Replaces Items with a copy of the given entries stored as object.
                this.Items = (from IPluggableCriteria i in value select (object)i).ToList();
            }
        }

        public CriteriaObjectItem AddItem(object value1, CriteriaOperator criteriaOperator, object value2)
        {
            return AddItem(CriteriaConnector.AND, value1, criteriaOperator, value2, null);
        }

        public CriteriaObjectItem AddItem(CriteriaConnector criteriaConnector, object value1, CriteriaOperator criteriaOperator, object value2)
        {
            return AddItem(criteriaConnector, value1, criteriaOperator, value2, null);
        }

        /// <summary>
        /// Appends a condition after converting each operand with getStringValue; a null operand
        /// stays null and later renders as NULL.
        /// </summary>
        public CriteriaObjectItem AddItem(CriteriaConnector criteriaConnector, object value1, CriteriaOperator criteriaOperator, object value2, object value3)
        {
            // The list is created lazily through the PluggableItems setter so the Add below has a
            // list to go into.
            if (this.Items == null) PluggableItems = new List<IPluggableCriteria>();

            string value1String = getStringValue(value1);
            string value2String = getStringValue(value2);
            string value3String = getStringValue(value3);

            CriteriaObjectItem item = new CriteriaObjectItem() { Connector = criteriaConnector, Value1 = value1String, 
                Operator = criteriaOperator, Value2 = value2String, Value3 = value3String };
            
            this.Items.Add(item);

            return item;
        }

        public CriteriaObjectGroup AddGroup()
        {
            return AddGroup(CriteriaConnector.AND, null);
        }

        public CriteriaObjectGroup AddGroup(CriteriaConnector criteriaConnector)
        {
            return AddGroup(criteriaConnector, null);
        }

        /// <summary>
        /// Appends an empty group and returns it so the caller can fill it through its own AddItem
        /// and AddGroup.
        /// </summary>
        public CriteriaObjectGroup AddGroup(CriteriaConnector criteriaConnector, string name)
        {
            // The counter rises before the name check, so named groups are counted too: adding a
            // group named X and then an unnamed one names the second Group2.
            _groupCount++;

            if (this.Items == null) PluggableItems = new List<IPluggableCriteria>();

            if (string.IsNullOrEmpty(name)) name = string.Format("Group{0}", _groupCount);
            CriteriaObjectGroup group = new CriteriaObjectGroup() { Connector = criteriaConnector, Name = name };

            this.Items.Add(group);

            return group;
        }

        /// <summary>
        /// Turns an operand into its stored string: DateTime as day/month/year with any time of day
        /// dropped, decimal through ToXmlValue with 2 as argument, anything else through ToString,
        /// and null stays null.
        /// </summary>
        private string getStringValue(object value)
        {
            if (value != null)
            {
                if (value.GetType() == typeof(DateTime))
                {
                    return string.Format("{0:dd/MM/yyyy}", value);
                }
                else if (value.GetType() == typeof(decimal))
                {
                    return ((decimal)value).ToXmlValue(2);
                }
                else
                {
                    return value.ToString();
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Root of a criteria tree and the only node type here that converts itself to and from XML.
    /// </summary>
    public class CriteriaObject : CriteriaBaseArray
    {
        /// <summary>
        /// Always reads 1.00; the empty setter gives the property a setter for XML serialization
        /// while any value read back is discarded.
        /// </summary>
        [XmlAttribute("version")]
        public string Version
        {
            get { return "1.00"; }
            set { }
        }
        public string Remarks { get; set; }

        /// <summary>
        /// Joins the top-level entries with their connectors, skipping the first one's: items a = 1
        /// (AND) then b &lt; 2 (OR) render as a = 1 OR b &lt; 2.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Items must be non-null here, which holds only after AddItem, AddGroup or the
            // PluggableItems setter has run.
            foreach (IPluggableCriteria item in Items)
            {
                if (sb.Length == 0)
                {
                    // Appending an entry calls its ToString, so nested groups render recursively.
                    sb.Append(item);
                }
                else
                {
                    sb.AppendFormat(" {0} {1}", item.Connector, item);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the OuterXml of the document that Serializacao.Serialize builds for this whole
        /// tree.
        /// </summary>
        public string Serialize()
        {
            return Serializacao.Serialize(this).OuterXml;
        }

        public static CriteriaObject Deserialize(string xmlContent)
        {
            return Serializacao.DeSerialize<CriteriaObject>(xmlContent);
        }
    }

    #region Pluggables
    /// <summary>
    /// Leaf condition whose operands are strings, already formatted by getStringValue when added
    /// through AddItem.
    /// </summary>
    public class CriteriaObjectItem : IPluggableCriteria
    {
        [XmlAttribute("connector")]
        public CriteriaConnector Connector { get; set; }

        [XmlAttribute("value1")]
        public string Value1 { get; set; }

        [XmlAttribute("operator")]
        public CriteriaOperator Operator { get; set; }

        [XmlAttribute("value2")]
        public string Value2 { get; set; }

        [XmlAttribute("value3")]
        public string Value3 { get; set; }

        /// <summary>
        /// Renders Value1, the operator sign and the right-hand side, writing NULL for any missing
        /// operand.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("{0} {1} ", Value1 ?? "NULL", CriteriaHelper.GetOperatorSign(Operator));

            // Between uses both Value2 and Value3: Idade, Between, 18, 30 renders as Idade BETWEEN
            // 18 AND 30; other operators ignore Value3.
            if (Operator == CriteriaOperator.Between) // é do tipo BETWEEN
            {                
                sb.AppendFormat("{0} AND {1}", Value2 ?? "NULL", Value3 ?? "NULL");
            }
            else
            {
                sb.Append(Value2 ?? "NULL");
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Nested group that inherits the entry list and Add methods, so groups can contain groups to
    /// any depth.
    /// </summary>
    public class CriteriaObjectGroup : CriteriaBaseArray, IPluggableCriteria
    {
        [XmlAttribute("connector")]
        public CriteriaConnector Connector { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Wraps the entries in parentheses and, like the root, skips the first entry's connector:
        /// a = 1 (AND) and b &lt; 2 (OR) give ( a = 1 OR b &lt; 2 ).
        /// </summary>
        public override string ToString()
        {
            // A group with no entries renders as a placeholder instead of empty parentheses.
            if (Items == null || Items.Count == 0)
            {
                return "(...)";
            }

            StringBuilder sb = new StringBuilder();

            if (Items.Count > 0) sb.Append("( ");

            foreach (IPluggableCriteria item in Items)
            {
                // Before the first entry the builder holds only the opening parenthesis, which is
                // how that entry is recognised.
                if (sb.Length == 0 || sb.ToString() == "( ")
                {
                    sb.Append(item);
                }
                else
                {
                    sb.AppendFormat(" {0} {1}", item.Connector, item);
                }
            }

            if (Items.Count > 0) sb.Append(" )");

            return sb.ToString();
        }
    }
    #endregion
}
