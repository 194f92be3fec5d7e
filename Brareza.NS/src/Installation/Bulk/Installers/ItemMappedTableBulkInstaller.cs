/*
 * Handler taking the installer and a CancelEventArgs it may set Cancel on.
 */
namespace Brareza.NS.Installation.Bulk.Installers
{
	public delegate void eventChain(ItemMappedTableBulkInstaller installer, System.ComponentModel.CancelEventArgs args);
}
