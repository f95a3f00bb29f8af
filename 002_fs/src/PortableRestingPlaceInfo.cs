/*
 * Extends RestingPlaceInfo, handing id and parameters to the base constructor and adding nothing.
 */
namespace fs
{
	public class PortableRestingPlaceInfo : RestingPlaceInfo
	{
		public PortableRestingPlaceInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}
}
