namespace Brareza.NS.StandardItems.SoftwareDelivery
{
}
