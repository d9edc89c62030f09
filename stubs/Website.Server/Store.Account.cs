// Part of the stand-in back end: the accounts' addresses, web orders, sales orders and back orders.
using Website.Shared;
using Website.Shared.Orders;

namespace Website.Server;

public partial class Store
{
    /// <summary>Delivery addresses by account code.</summary>
    public Dictionary<string, List<CustomerLocation>> Locations { get; set; } = new();
    /// <summary>The chosen default delivery address by user id.</summary>
    public Dictionary<string, string> DefaultAddresses { get; set; } = new();
    public EmailText AddressChangeEmail { get; set; }
    public List<AccountWebOrder> WebOrders { get; set; } = new();
    public List<AccountOrder> SalesOrders { get; set; } = new();
    public List<AccountBackOrder> BackOrders { get; set; } = new();
}

public class AccountWebOrder : WebOrder
{
    public string AccountCode { get; set; }
    public List<WebOrderLine> Lines { get; set; } = new();
}

public class AccountOrder : Order
{
    public List<OrderLine> Lines { get; set; } = new();
}

public class AccountBackOrder : BackOrder
{
    public string AccountCode { get; set; }
}
