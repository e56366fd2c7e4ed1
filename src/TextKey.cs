public class TextKey
{
	public readonly string id;
	public readonly string param;
	public readonly int? quantity;
	public readonly TextKey slotKey;

	public TextKey(string id)
	{
		this.id = id;
	}

	public TextKey(string id, string param) : this(id)
	{
		this.param = param;
	}

	public TextKey(string id, int quantity) : this(id)
	{
		this.quantity = quantity;
	}

	public TextKey(string id, TextKey slotKey) : this(id)
	{
		this.slotKey = slotKey;
	}

	// Lets a plain id stand for its key; it also makes Language.GetText(id, null) pick the string overload (MapRankingButton).
	public static implicit operator TextKey(string id)
	{
		return id == null ? null : new TextKey(id);
	}
}
