namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Kinds of quick action a hot link offers; numbered by position, so new actions go at the end.
    /// </summary>
    public enum HotLinkMenuGroupTypes
    {
        JumpLink,               // navigate to another page/tab/overlay/etc
        ClearStatus,            // clear the status assigned to entity
        Scrap,                  // scrap an instance
        UpdateToolQuantity,     // opens up an editor to update the quantity if appropriate
        TransferHomeLocation,   // move a device status instance to a new location
        TransferCustody,        // move an instance from employee to employee
        DeliverTo,              // move the issued tool out of lost for delivery
        CompleteProcess,        // revert an instance from double transmission to completed, or mark a maintenance instance as complete
        PrintTag,               // print a tool tag
    }
}
