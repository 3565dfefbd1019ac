using System;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Used with DataContracts to mark an object's property that can be null from the db's perspective.  This enables WCF to pass back null values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class IsDbNullable : Attribute
    {
    }

    /// <summary>
    /// Used with DataContracts to mark an object's property that will not be used in the update test of EntityObjectBase.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ExcludeFromUpdateTest : Attribute
    {
    }

    /// <summary>
    /// Used with DataContracts to mark an object's property that will not be used in the equals test of EntityObjectBase.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ExcludeFromMatchTest : Attribute
    {
    }

    /// <summary>
    /// Used with DataContracts to mark an object's property as being a DB foreign key ID. Currently this is only used
    /// in attaching with file transfers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class IsDbForeignKey : Attribute
    {
    }

    /// <summary>
    /// Used with DataContracts to mark an object's property indicating the property should
    /// not stripped of illegal escape characters (prevent deserialization errors).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ExcludeFromStringCleanup : Attribute
    {
    }
}
