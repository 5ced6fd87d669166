/*
 * The private constructor keeps this sealed class from being instantiated elsewhere.
 */
using System.Resources;
namespace DocumentEditing
{
	internal sealed class StaticHelpers
	{
		private StaticHelpers()
		{
		}
	}
}
