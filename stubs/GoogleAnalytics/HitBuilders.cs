// Stand-in for Google Analytics for Unity's hit builders (HitBuilder<T> and the builders of screen,
// event, exception, timing, transaction and item hits): each keeps the fields it was given, which
// GoogleAnalyticsV4 records.
using System.Collections.Generic;
using System.Text;

public abstract class HitBuilder<T> where T : HitBuilder<T>
{
	private readonly List<KeyValuePair<string, object>> fields = new List<KeyValuePair<string, object>>();
	private readonly SortedDictionary<int, string> customDimensions = new SortedDictionary<int, string>();
	private readonly SortedDictionary<int, float> customMetrics = new SortedDictionary<int, float>();

	public T SetCustomDimension(int dimensionNumber, string value)
	{
		customDimensions[dimensionNumber] = value;
		return (T)this;
	}

	public T SetCustomMetric(int metricNumber, float value)
	{
		customMetrics[metricNumber] = value;
		return (T)this;
	}

	protected T Set(string name, object value)
	{
		fields.RemoveAll(f => f.Key == name);
		fields.Add(new KeyValuePair<string, object>(name, value));
		return (T)this;
	}

	public override string ToString()
	{
		StringBuilder text = new StringBuilder();
		foreach (KeyValuePair<string, object> field in fields)
		{
			text.Append(text.Length > 0 ? " " : string.Empty).Append(field.Key).Append('=').Append(field.Value);
		}
		foreach (KeyValuePair<int, string> dimension in customDimensions)
		{
			text.Append(text.Length > 0 ? " " : string.Empty).Append("cd").Append(dimension.Key).Append('=').Append(dimension.Value);
		}
		foreach (KeyValuePair<int, float> metric in customMetrics)
		{
			text.Append(text.Length > 0 ? " " : string.Empty).Append("cm").Append(metric.Key).Append('=').Append(metric.Value);
		}
		return text.ToString();
	}
}

public class AppViewHitBuilder : HitBuilder<AppViewHitBuilder>
{
	public AppViewHitBuilder SetScreenName(string screenName)
	{
		return Set("screenName", screenName);
	}
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
	public EventHitBuilder SetEventCategory(string eventCategory)
	{
		return Set("category", eventCategory);
	}

	public EventHitBuilder SetEventAction(string eventAction)
	{
		return Set("action", eventAction);
	}

	public EventHitBuilder SetEventLabel(string eventLabel)
	{
		return Set("label", eventLabel);
	}
}

/// <summary>
/// Empty in this stub, unlike the plugin's ExceptionHitBuilder, which has setters for the
/// exception's description and whether it was fatal, so here such a hit carries only custom
/// dimensions and metrics.
/// </summary>
public class ExceptionHitBuilder : HitBuilder<ExceptionHitBuilder>
{
}

/// <summary>
/// Empty in this stub, unlike the plugin's TimingHitBuilder, which sets the timing's category,
/// interval, name and label, so here such a hit carries only custom dimensions and metrics.
/// </summary>
public class TimingHitBuilder : HitBuilder<TimingHitBuilder>
{
}

public class TransactionHitBuilder : HitBuilder<TransactionHitBuilder>
{
	public TransactionHitBuilder SetTransactionID(string transactionID)
	{
		return Set("transactionID", transactionID);
	}

	public TransactionHitBuilder SetAffiliation(string affiliation)
	{
		return Set("affiliation", affiliation);
	}

	public TransactionHitBuilder SetRevenue(double revenue)
	{
		return Set("revenue", revenue);
	}
}

public class ItemHitBuilder : HitBuilder<ItemHitBuilder>
{
	public ItemHitBuilder SetTransactionID(string transactionID)
	{
		return Set("transactionID", transactionID);
	}

	public ItemHitBuilder SetName(string name)
	{
		return Set("name", name);
	}

	public ItemHitBuilder SetSKU(string sku)
	{
		return Set("sku", sku);
	}

	public ItemHitBuilder SetCategory(string category)
	{
		return Set("category", category);
	}

	public ItemHitBuilder SetPrice(double price)
	{
		return Set("price", price);
	}

	public ItemHitBuilder SetCurrencyCode(string currencyCode)
	{
		return Set("currency", currencyCode);
	}

	public ItemHitBuilder SetQuantity(long quantity)
	{
		return Set("quantity", quantity);
	}
}
