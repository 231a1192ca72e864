using System;

/** \class LibraryDataSheetConnection
 *  Class used to define what type of ProtoData should be parsed
 *  for each row of a DataSheet.
 */
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class LibraryDataSheetConnection : Attribute
{
    /// <summary>
    /// Inherited is true, so subclasses of a marked library class carry the same connection.
    /// </summary>
    public Type ProtoDataType;
    public string DataSheetName;
    public bool ClearOutOldData;
}

/** \class DataSheetFieldConnection
 *  Class used to connect a ProtoData field to a column upon Deserialization.
 *  If none is used, defaults to exact name match, BUT
 *  "camelCaseMatching" IS _AMBIGUOUS_ AND SHOULD BE CONNECTED TO COLUMN MANUALLY.
 */
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DataSheetFieldConnection : Attribute
{
    public string ColumnName;
    public string CustomParser;

    /// <summary>
    /// With no arguments, both ColumnName and CustomParser are null.
    /// </summary>
    public DataSheetFieldConnection() :
        this((string)null, (string)null)
    {
    }

    public DataSheetFieldConnection(string columnName) :
        this(columnName, (string)null)
    {
    }

    public DataSheetFieldConnection(string columnName, string parser)
    {
        ColumnName = columnName;
        CustomParser = parser;
    }
}

/** \class PropertyProtoDataReference
 *  Class for connecting a string to a ProtoData object.
 *  Enables the ProtoDatabase to be filled based on the property contents.
 */
[AttributeUsage(AttributeTargets.Property)]
public class PropertyProtoDataReference : Attribute
{
    /// <summary>
    /// Only properties may carry this; RequiredProtoDataType below is for fields.
    /// </summary>
    public Type type;

    public PropertyProtoDataReference(Type type)
    {
        this.type = type;
    }
}

/** \class RequiredProtoDataType
 *  Class used to indicate the ProtoDatabase requires a certain type to be present.
 *  Can also specify and indentifier to filter the data by.
 *  Enables the ProtoDatabase to be filled based based on the field contents.
 */
[AttributeUsage(AttributeTargets.Field)]
public class RequiredProtoDataType : Attribute
{
    public Type type;
    public string idFilter;

    /// <summary>
    /// The filter is string.Empty here, not null, so this constructor never leaves idFilter null.
    /// </summary>
    public RequiredProtoDataType(Type type) :
        this(type, string.Empty)
    { }

    public RequiredProtoDataType(Type type, string idFilter)
    {
        this.type = type;
        this.idFilter = idFilter;
    }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class OptionalProtoDataField : Attribute
{ }

[AttributeUsage(AttributeTargets.Field)]
public class HardcodedProtoDataReference : Attribute
{
    public Type type;

    public HardcodedProtoDataReference(Type type)
    {
        this.type = type;
    }
}
