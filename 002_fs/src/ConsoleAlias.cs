/*
 * Serializable name and value string pair, both empty until the constructor assigns them.
 */
using System;

namespace fs
{
	[Serializable]
	public class ConsoleAlias
	{
		public string	aliasName		= string.Empty;
		public string	aliasValue		= string.Empty;

		public ConsoleAlias(string name, string value)
		{
			aliasName = name;
			aliasValue = value;
		}
	}
}
