/*
 * Formats any sequence for logs; a null sequence gives "null".
 */
using System.Collections;
using System.Text;

public static class ListUtils
{
	// "[a, b, c]" for logs.
	public static string ToString(IEnumerable items)
	{
		if (items == null)
			return "null";
		StringBuilder builder = new StringBuilder("[");
		foreach (object item in items)
		{
			// A length above 1 means an item already follows the bracket.
			if (builder.Length > 1)
				builder.Append(", ");
			builder.Append(item);
		}
		return builder.Append(']').ToString();
	}
}
