/*
 * A four-member placement enum with explicit values zero through three.
 */
namespace DocumentEditing
{
	public enum ViewPlacement
	{
		Value0 = 0,
		Value1 = 1,
		Value2 = 2,
		Value3 = 3
	}
}
