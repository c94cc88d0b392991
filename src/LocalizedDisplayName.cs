/*
 * Display name attribute whose text is the string resource for the given key.
 */
using System.ComponentModel;

namespace InputOutputHelper
{
	internal class LocalizedDisplayName : DisplayNameAttribute
	{
		public LocalizedDisplayName(string key)
			: base(Properties.Strings.ResourceManager.GetString(key))
		{
		}
	}
}
