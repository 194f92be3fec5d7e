namespace Brareza.SoftwareManagement.DataClasses
{
	public delegate void FileDetailsRowChangeEventHandler(object sender, FileDetailsRowChangeEvent e);
}
