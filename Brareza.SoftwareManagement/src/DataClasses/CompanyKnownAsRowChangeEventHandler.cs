namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void CompanyKnownAsRowChangeEventHandler(object sender, CompanyKnownAsRowChangeEvent e);
}
