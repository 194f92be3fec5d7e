namespace Brareza.NS.StandardItems.Collection.Scoping.DataAccessLayer
{
}
