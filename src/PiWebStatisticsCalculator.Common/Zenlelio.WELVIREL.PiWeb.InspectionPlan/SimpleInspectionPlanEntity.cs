/*
 * Holds one inspection plan entity, a part or a characteristic, as a path, identity fields and a
 * dictionary of attribute values keyed by ushort. It keeps no history, so every date-based
 * accessor returns the current state. Constructors build it from raw fields, copy another entity's
 * attributes, or adopt a supplied dictionary. All typed getters go through GetValue, and the
 * drawing and CAD accessors read fixed attribute keys through GetNumber. Serialize writes a node
 * tree in which each attribute value carries a one-letter type prefix, and the static Deserialize
 * fills a blank instance from the same tree, so both sides of that format must change together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Xml;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using SerializationHelper = Zenlelio.WELVIREL.PiWeb.Serialization.Xml.SerializationHelper;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
    /// <summary>
    /// The simple implementation of a inspection plan entity.
    /// </summary>
    public class SimpleInspectionPlanEntity : IInspectionPlanEntity, IFormattable, IReadOnlyCadLocation, IAttributeCollection, IReadOnlyDrawingTarget
    {
        #region members

        /// <summary>
        /// Attribute storage. A key that is present with a null value counts for EntityValueExists
        /// but not for HasEntityValue. The constructors that take a dictionary replace this with
        /// the caller's own instance, so later writes through the indexer change that dictionary
        /// too.
        /// </summary>
        private readonly Dictionary<ushort, object> _EntityValues = new Dictionary<ushort, object>();
        /// <summary>
        /// Backing field for Timestamp. The setter stores local time, and only the private
        /// constructor writes this field directly, setting it to DateTime.MinValue.
        /// </summary>
        private DateTime _Timestamp;

        #endregion members

        #region c'tor

        /// <summary>Initializes a new instance of the <see cref="SimpleInspectionPlanEntity" /> class.
        /// </summary>
        public SimpleInspectionPlanEntity(Guid uuid, uint version, DateTime timeStamp, string comment, PathInformation path, InspectionPlanEntity type)
        {
            Uuid = uuid;
            Type = type;
            // Goes through the setter, so a UTC timeStamp is stored converted to local time.
            Timestamp = timeStamp;
            Version = version;
            Path = path;
            Comment = comment;
        }

        /// <summary>Initializes a new instance of the <see cref="SimpleInspectionPlanEntity" /> class as a copy of <paramref name="prototype"/>.
        /// </summary>
        public SimpleInspectionPlanEntity(IInspectionPlanEntity prototype)
            : this(prototype.Uuid, prototype.Version, prototype.Timestamp, prototype.Comment, prototype.Path, prototype.Type)
        {
            // Fills this entity's own new dictionary, so adding or removing keys here later leaves
            // the prototype's attribute set alone.
            foreach (AttributeValue attribute in prototype.GetAllAttributes())
            {
                _EntityValues[attribute.Key] = attribute.Value;
            }
        }

        /// <summary>Initializes a new instance of the <see cref="SimpleInspectionPlanEntity" /> class as a copy of <paramref name="prototype"/> with the given parent.
        /// </summary>
        public SimpleInspectionPlanEntity(IInspectionPlanEntity prototype, IInspectionPlanEntity parent)
            : this(prototype.Uuid, prototype.Version, prototype.Timestamp, prototype.Comment, prototype.Path, prototype.Type)
        {
            foreach (AttributeValue attribute in prototype.GetAllAttributes())
            {
                _EntityValues[attribute.Key] = attribute.Value;
            }
            // Parent has no setter, so constructors like this one are the only way to attach a
            // parent. The other copy constructors leave it null even when the prototype has one.
            Parent = parent;
        }

        /// <summary>Initializes a new instance of the <see cref="SimpleInspectionPlanEntity" /> class as a copy of <paramref name="prototype"/> with another path.
        /// </summary>
        public SimpleInspectionPlanEntity(IInspectionPlanEntity prototype, PathInformation path)
            : this(prototype)
        {
            // Replaces the path that this(prototype) already copied and keeps the uuid. Equals and
            // GetHashCode use only Path, so once the path differs the result no longer equals the
            // prototype.
            Path = path;
            foreach (AttributeValue attribute in prototype.GetAllAttributes())
            {
                _EntityValues[attribute.Key] = attribute.Value;
            }
        }

        /// <summary>Initializes a new instance of the <see cref="SimpleInspectionPlanEntity" /> class as a copy of <paramref name="prototype"/> with another path and uuid.
        /// </summary>
        public SimpleInspectionPlanEntity(IInspectionPlanEntity prototype, PathInformation path, Guid uuid)
            : this(prototype, path)
        {
            // Applied after the path and attribute copy. The prototype's version, timestamp,
            // comment and type are kept.
            Uuid = uuid;
        }

        /// <summary>Initializes a new instance of the <see cref="SimpleInspectionPlanEntity" /> class with a new uuid.
        /// </summary>
        public SimpleInspectionPlanEntity(PathInformation path, InspectionPlanEntity type)
            : this(Guid.NewGuid(), 0u, DateTime.UtcNow, "", path, type)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="SimpleInspectionPlanEntity" /> class with the given attribute values.
        /// </summary>
        public SimpleInspectionPlanEntity(Guid uuid, uint version, DateTime timeStamp, string comment, PathInformation path, InspectionPlanEntity type, Dictionary<ushort, object> entityValues)
            : this(uuid, version, timeStamp, comment, path, type)
        {
            // Adopts the caller's dictionary as the storage itself rather than copying it, and
            // drops the empty one from the field initializer.
            _EntityValues = entityValues;
            Path = path;
        }

        /// <summary>Initializes a new instance of the <see cref="SimpleInspectionPlanEntity" /> class with the given parent and attribute values.
        /// </summary>
        public SimpleInspectionPlanEntity(Guid uuid, uint version, DateTime timeStamp, string comment, PathInformation path, InspectionPlanEntity type, IInspectionPlanEntity parent, Dictionary<ushort, object> entityValues)
            : this(uuid, version, timeStamp, comment, path, type)
        {
            // As above, the passed dictionary becomes the storage itself and is shared with the
            // caller.
            _EntityValues = entityValues;
            Parent = parent;
            Path = path;
        }

        #endregion c'tor

        #region properties

        /// <summary>
        /// The number of attributes of this entity.
        /// </summary>
        public int AttributeCount
        {
            // Counts keys, including those whose value is null.
            get { return _EntityValues.Count; }
        }

        /// <inheritdoc />
        public IInspectionPlanEntity Parent { get; }

        /// <inheritdoc />
        public PathInformation Path { get; private set; }

        /// <inheritdoc />
        public string Name
        {
            // Null when Path is null, which happens for an entity from Deserialize whose input has
            // no Path node.
            get { return Path != null ? Path.Name : null; }
        }

        /// <inheritdoc />
        public string Comment { get; set; }

        /// <inheritdoc />
        public object this[ushort key]
        {
            get { return GetValue(key); }
            // DBNull.Value is stored as null, so database nulls read back as null and the typed
            // getters return null for them. The key itself still exists afterwards.
            set { _EntityValues[key] = value == DBNull.Value ? null : value; }
        }

        /// <inheritdoc />
        public IInspectionPlanEntity this[DateTime date]
        {
            // No history is kept, so any date yields this same entity.
            get { return this; }
        }

        /// <inheritdoc />
        public object this[ushort key, DateTime date]
        {
            // The date is ignored; this is the current value, the same as this[key].
            get { return GetValue(key); }
        }

        /// <inheritdoc />
        public Guid Uuid { get; private set; }

        /// <inheritdoc />
        public uint Version { get; private set; }

        /// <inheritdoc />
        public DateTime Timestamp
        {
            get { return _Timestamp; }
            // Converts on every set. ToLocalTime treats an Unspecified kind as UTC and leaves a
            // value that is already Local unchanged.
            set { _Timestamp = value.ToLocalTime(); }
        }

        /// <inheritdoc />
        public InspectionPlanEntity Type { get; private set; }

        /// <inheritdoc />
        public IEnumerable<IInspectionPlanEntity> History
        {
            // Always empty, because this entity keeps no earlier versions.
            get { yield break; }
        }

        #endregion properties

        #region methods

        /// <inheritdoc />
        public override string ToString()
        {
            return Path.ToString();
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Any object that is not an IInspectionPlanEntity becomes null and compares unequal.
            return Equals(obj as IInspectionPlanEntity);
        }

        /// <inheritdoc />
        public bool Equals(IInspectionPlanEntity otherEntity)
        {
            // Identity is the path alone. Uuid, version, type and attributes are not compared, so
            // two entities at the same path are equal even with different uuids.
            return otherEntity != null && Path.Equals(otherEntity.Path);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Matches Equals by hashing only the path, so entities at the same path collide as
            // dictionary or set keys.
            return Path.GetHashCode();
        }

        /// <inheritdoc />
        public AttributeValue[] GetAllAttributes()
        {
            // Builds a new array on each call, in the dictionary's enumeration order, and includes
            // null values.
            return _EntityValues.Select(v => new AttributeValue(v.Key, v.Value)).ToArray();
        }

        /// <inheritdoc />
        public bool HasEntityValue(ushort key)
        {
            // True only when the key exists and its value is not null; compare EntityValueExists.
            return _EntityValues.ContainsKey(key) && _EntityValues[key] != null;
        }

        /// <inheritdoc />
        public bool EntityValueExists(ushort key)
        {
            return _EntityValues.ContainsKey(key);
        }

        /// <inheritdoc />
        public object GetValue(ushort key)
        {
            // A missing key and a stored null both give null here.
            if (_EntityValues.ContainsKey(key))
            {
                return _EntityValues[key];
            }
            return null;
        }

        /// <inheritdoc />
        public double? GetNumber(ushort key)
        {
            object value = this[key];
            if (value != null)
            {
                return Convert.ToDouble(value);
            }
            return null;
        }

        /// <inheritdoc />
        public double? GetNumber(ushort key, DateTime date)
        {
            // Same result as GetNumber(key), since the date is ignored.
            object value = this[key, date];
            if (value != null)
            {
                return Convert.ToDouble(value);
            }
            return null;
        }

        /// <inheritdoc />
        public DateTime? GetDate(ushort key)
        {
            object value = this[key];
            if (value != null)
            {
                // An unboxing cast, so a stored string or number throws InvalidCastException
                // instead of being parsed.
                return (DateTime)value;
            }
            return null;
        }

        /// <inheritdoc />
        public DateTime? GetDate(ushort key, DateTime date)
        {
            object value = this[key, date];
            if (value != null)
            {
                return (DateTime)value;
            }
            return null;
        }

        /// <inheritdoc />
        public string GetStringOrNull(ushort key)
        {
            object value = this[key];
            if (value == null)
            {
                return null;
            }
            // Unlike GetString, keeps a null value distinct from an empty string.
            return Convert.ToString(value);
        }

        /// <inheritdoc />
        public string GetString(ushort key)
        {
            // Convert.ToString turns a missing or null value into an empty string and formats with
            // the current culture.
            return Convert.ToString(this[key]);
        }

        /// <inheritdoc />
        public string GetString(ushort key, IFormatProvider provider)
        {
            // Same as above, but the given provider controls number and date formatting.
            return Convert.ToString(this[key], provider);
        }

        /// <inheritdoc />
        public string GetString(ushort key, DateTime date)
        {
            return Convert.ToString(this[key, date]);
        }

        /// <inheritdoc />
        public string GetString(ushort key, DateTime date, IFormatProvider provider)
        {
            return Convert.ToString(this[key, date], provider);
        }

        /// <inheritdoc />
        public CatalogEntry GetCatalogueEntry(ushort key)
        {
            // Returns null both for a missing key and for a value of any other type.
            return this[key] as CatalogEntry;
        }

        /// <inheritdoc />
        public CatalogEntry GetCatalogueEntry(ushort key, DateTime date)
        {
            return this[key, date] as CatalogEntry;
        }

        /// <inheritdoc />
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Only the exact format "S" is special and gives the path's Name. Every other format,
            // including null, gives the full path text.
            if (format == "S")
            {
                return Path.Name;
            }
            return ToString();
        }

        /// <inheritdoc />
        public Point? GetDrawingTarget()
        {
            Point? result = null;
            // Drawing coordinates are read only for characteristics, so parts always give null.
            if (Type == InspectionPlanEntity.Characteristic)
            {
                var x = GetNumber(2812);
                var y = GetNumber(2813);
                // Both coordinates must be set. One alone gives null rather than a point with a
                // default coordinate.
                if (x.HasValue && y.HasValue)
                {
                    result = new Point(x.Value, y.Value);
                }
            }
            return result;
        }

        /// <inheritdoc />
        public Point3D? GetCadLocation()
        {
            Point3D? result = null;
            if (Type == InspectionPlanEntity.Characteristic)
            {
                // The location comes from attribute keys 2543 to 2545, and all three must be
                // present or the result is null.
                var x = GetNumber(2543);
                var y = GetNumber(2544);
                var z = GetNumber(2545);
                if (x.HasValue && y.HasValue && z.HasValue)
                {
                    result = new Point3D(x.Value, y.Value, z.Value);
                }
            }
            return result;
        }

        /// <inheritdoc />
        public Vector3D? GetCadDirection()
        {
            Vector3D? result = null;
            if (Type == InspectionPlanEntity.Characteristic)
            {
                // The direction uses its own keys, 2540 to 2542, and is returned as read, without
                // normalizing.
                var x = GetNumber(2540);
                var y = GetNumber(2541);
                var z = GetNumber(2542);
                if (x.HasValue && y.HasValue && z.HasValue)
                {
                    result = new Vector3D(x.Value, y.Value, z.Value);
                }
            }
            return result;
        }

        #endregion methods

        #region message handling

        /// <summary>
        /// Writes this instance to the writable node.
        /// </summary>
        /// <param name="node">The node to write to.</param>
        public void Serialize(IWritableNode node)
        {
            // Deserialize matches child nodes by name, so the order of these elements is not
            // something it depends on.
            node.WriteGuidElement("Uuid", Uuid);
            node.WriteDateTimeElement("Timestamp", Timestamp);
            // Any type other than Part is written as "C", and Deserialize reads any text other
            // than "P" as a characteristic.
            node.WriteStringElement("Type", Type == InspectionPlanEntity.Part ? "P" : "C");
            // Written with the invariant culture so that uint.Parse in Deserialize, which also
            // uses it, reads the same number back.
            node.WriteStringElement("Version", Version.ToString(CultureInfo.InvariantCulture));

            // The Path element is always written, empty when Path is null. Deserialize then builds
            // a PathInformation from no elements rather than leaving Path null.
            node.PushNode("Path");
            if (Path != null)
            {
                foreach (PathElement pathElement in Path)
                {
                    node.PushNode("N");
                    // Each segment carries its own P or C type marker besides its name text.
                    node.WriteStringAttribute("T", pathElement.Type == InspectionPlanEntity.Part ? "P" : "C");
                    node.WriteString(pathElement.Value);
                    node.PopNode();
                }
            }
            node.PopNode();

            node.PushNode("Attributes");
            foreach (var catalogOrSimpleValue in _EntityValues)
            {
                // Defaults used when no case below matches. Null, empty strings and any other
                // type, such as long or float, are all written as a bare "e" and read back as an
                // empty string.
                string typeKey = "e";
                string val = "";
                switch (catalogOrSimpleValue.Value)
                {
                    case CatalogEntry catalogEntry:
                        typeKey = "c";
                        // Catalog entries are converted to their SOAP form and embedded as XML
                        // text after the "c" prefix.
                        val = SerializationHelper.GetXML(DataService.Converters.CatalogEntryExtension.ToSoap(catalogEntry));
                        break;
                    case string stringValue when !string.IsNullOrEmpty(stringValue):
                        typeKey = "s";
                        val = stringValue;
                        break;
                    case DateTime dateTimeValue:
                        typeKey = "t";
                        // Round-trip mode keeps the DateTime kind, so Deserialize restores UTC,
                        // local or unspecified as it was.
                        val = XmlConvert.ToString(dateTimeValue, XmlDateTimeSerializationMode.RoundtripKind);
                        break;
                    case double _:
                        typeKey = "d";
                        // ReSharper disable once PossibleNullReferenceException
                        val = Convert.ToDouble(catalogOrSimpleValue.Value).ToString("G17", CultureInfo.InvariantCulture);
                        break;
                    case int _:
                        typeKey = "i";
                        // ReSharper disable once PossibleNullReferenceException
                        val = Convert.ToInt32(catalogOrSimpleValue.Value).ToString(CultureInfo.InvariantCulture);
                        break;
                }

                node.PushNode("Att");
                node.WriteIntegerAttribute("Key", catalogOrSimpleValue.Key);
                // The value text is the one-letter type prefix directly followed by the value, for
                // example "sabc" for the string "abc".
                node.WriteString(typeKey + val);
                node.PopNode();
            }
            node.PopNode();
        }

        /// <summary>
        /// Reads a SimpleInspectionPlanEntity from a readable node.
        /// </summary>
        /// <param name="rootNode">The xml root node.</param>
        /// <returns>The parsed entity.</returns>
        public static SimpleInspectionPlanEntity Deserialize(IReadableNode rootNode)
        {
            // Starts from the private constructor: no path, a MinValue timestamp, version 0, and
            // no parent, which this format never carries.
            SimpleInspectionPlanEntity planEntity = new SimpleInspectionPlanEntity();

            // Child nodes are dispatched by name. Unknown names are skipped and missing ones leave
            // the defaults, so a partial tree still yields an entity.
            foreach (IReadableNode node in rootNode.ReadNodes())
            {
                switch (node.Name)
                {
                    case "Uuid":
                        planEntity.Uuid = node.ReadGuidElement();
                        break;

                    case "Timestamp":
                        // The setter converts to local time as well, and converting a value that
                        // is already local has no further effect.
                        planEntity.Timestamp = node.ReadDateTimeElement().ToLocalTime();
                        break;

                    case "Type":
                        planEntity.Type = node.ReadStringElement() == "P" ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic;
                        break;

                    case "Version":
                        // Throws on text that is not an unsigned integer.
                        planEntity.Version = uint.Parse(node.ReadStringElement(), CultureInfo.InvariantCulture);
                        break;

                    case "Path":
                        var pathElements = node
                            .ReadNodes()
                            .Select(pathElementNode => new PathElement(pathElementNode.ReadStringAttribute("T") == "P" ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic, pathElementNode.ReadStringElement()));
                        planEntity.Path = new PathInformation(pathElements);
                        break;

                    case "Attributes":
                        // Clears first so that only the attributes from this node remain, even if
                        // the tree holds more than one Attributes element.
                        planEntity._EntityValues.Clear();
                        foreach (var attributeNode in node.ReadNodes("Att"))
                        {
                            object val = null;
                            // The key is read as an integer and cast to ushort; a key written by
                            // Serialize is already in that range.
                            var key = (ushort)attributeNode.ReadIntegerAttribute("Key");
                            string encodedValue = attributeNode.ReadStringElement();
                            // The first character is the type prefix written by Serialize. An
                            // empty element text has no such character and throws here.
                            var typeKey = encodedValue[0];
                            var valueAsString = encodedValue.Substring(1);

                            // An unrecognized prefix matches no case and stores null for the key.
                            switch (typeKey)
                            {
                                case 'e':
                                    // "e" always becomes an empty string, so a null attribute
                                    // written by Serialize comes back as "", not null.
                                    val = "";
                                    break;

                                case 'c':
                                    val = DataService.Converters.CatalogEntryExtension.ToRest(SerializationHelper.GetObject<DataService.Soap.CatalogEntry>(valueAsString));
                                    break;

                                case 's':
                                    val = valueAsString;
                                    break;

                                case 't':
                                    val = XmlConvert.ToDateTime(valueAsString, XmlDateTimeSerializationMode.RoundtripKind);
                                    break;

                                case 'd':
                                    // The invariant culture and Float style match the G17 text
                                    // that Serialize writes.
                                    if (double.TryParse(valueAsString, NumberStyles.Float, CultureInfo.InvariantCulture, out var doubleValue))
                                    {
                                        val = doubleValue;
                                    }
                                    else
                                    {
                                        // Fallback when parsing fails: text exactly equal to the
                                        // invariant form of double.MaxValue or double.MinValue
                                        // maps to that value, and anything else throws.
                                        if (valueAsString.Equals(double.MaxValue.ToString(CultureInfo.InvariantCulture)))
                                        {
                                            val = double.MaxValue;
                                        }
                                        else
                                        {
                                            if (valueAsString.Equals(double.MinValue.ToString(CultureInfo.InvariantCulture)))
                                            {
                                                val = double.MinValue;
                                            }
                                            else
                                            {
                                                throw new ArgumentException("Can't parse value as double: " + valueAsString);
                                            }
                                        }
                                    }
                                    break;

                                case 'i':
                                    val = int.Parse(valueAsString, CultureInfo.InvariantCulture);
                                    break;
                            }
                            // Uses Add rather than the indexer, so a key that appears twice in one
                            // Attributes node throws ArgumentException.
                            planEntity._EntityValues.Add(key, val);
                        }
                        break;
                }
            }
            return planEntity;
        }

        #endregion message handling

        #region private

        /// <summary>Initializes a new instance of the <see cref="SimpleInspectionPlanEntity" /> class.
        /// </summary>
        private SimpleInspectionPlanEntity()
        {
            // Deserialize relies on this blank state and fills in only the fields it finds.
            _Timestamp = DateTime.MinValue;
        }

        #endregion private
    }
}
