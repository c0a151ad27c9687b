/*
 * Names the property list formats: Auto, Binary and Xml.
 */
namespace PlistCS
{
	public enum plistType { Auto, Binary, Xml };
}
