/*
 * Declares the workbench as a props kind that hands its id and parameters to PropsInfo unchanged.
 */
namespace fs
{
	public class WorkbenchInfo : PropsInfo
	{
		public WorkbenchInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}
}
