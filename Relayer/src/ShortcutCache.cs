/*
 * Two static Hashtables, null until assigned, shared across the whole process.
 */
using System.Collections;

internal class ShortcutCache
{
	internal static Hashtable Items;
	internal static Hashtable Lookup;
}
