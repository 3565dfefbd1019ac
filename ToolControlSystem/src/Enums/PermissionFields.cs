namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Indexes of single permissions in an employee's combined permission array.
    /// </summary>
    public static class PermissionFields
    {
        public const int Device_LogIn = (int)Permissions.Device_LogIn;
        public const int Device_LDAPint8 = (int)Permissions.Device_LDAPint8;
        public const int Device_LDAPint9 = (int)Permissions.Device_LDAPint9;
    }
}
