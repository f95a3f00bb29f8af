/*
 * Extends PropsInfo, forwarding id and parameters to the base constructor without adding members.
 */
namespace fs
{
	public class ContainerInfo : PropsInfo
	{
		public ContainerInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}
}
