/*
 * Description attribute whose text is looked up by key in the project's string resources.
 */
using System.ComponentModel;

namespace InputOutputHelper
{
	internal class LocalizedDescriptionAttribute : DescriptionAttribute
	{
		public LocalizedDescriptionAttribute(string key)
			: base(Properties.Strings.ResourceManager.GetString(key))
		{
		}
	}
}
