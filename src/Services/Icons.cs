namespace Website.Client.Services
{
    /// <summary>The icons the <see cref="Shared.Icon"/> component draws.</summary>
    public enum Icons
    {
        /// <summary>
        /// Members take ordinals in declaration order, so inserting a name shifts the numeric value
        /// of every later one.
        /// </summary>
        Add, ArrowDown20, Basket, Camera, ChevronDown, ChevronUp, Colours, Delete, Download, Edit, Link,
        Lock, Menu, Password, Person, Refresh, Remove, Sale, Search, Unlock, Upload
    }
}
