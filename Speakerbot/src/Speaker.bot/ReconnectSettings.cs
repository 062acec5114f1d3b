/*
 * Holds the connect and reconnect options as a JSON-serialized object that raises PropertyChanged
 * when a setting is assigned. Each setter hands the backing field, the new value, the current
 * handler list and the property name to ChangeNotifier.SetProperty. Subscribing and unsubscribing
 * update the handler list with a lock-free compare-and-swap loop, so handlers may attach from any
 * thread.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json;

public class ReconnectSettings : INotifyPropertyChanged
{
	/// <summary>
	/// Combined delegate of all subscribers, replaced as a whole on every add or remove because
	/// delegates are immutable.
	/// </summary>
	private PropertyChangedEventHandler _propertyChanged;

	private bool _autoConnect;

	private bool _autoReconnect;

	private int _retryInterval;

	public event PropertyChangedEventHandler PropertyChanged
	{
		add
		{
			PropertyChangedEventHandler current = _propertyChanged;
			// Builds a new combined delegate from the snapshot and installs it only if the field
			// still holds that snapshot; if another thread changed it meanwhile, CompareExchange
			// returns the newer value and the combine repeats on it.
			while (true)
			{
				PropertyChangedEventHandler propertyChangedEventHandler = current;
				PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler, value);
				current = Interlocked.CompareExchange(ref _propertyChanged, updated, propertyChangedEventHandler);
				if (current == propertyChangedEventHandler)
				{
					break;
				}
			}
		}
		remove
		{
			PropertyChangedEventHandler current = _propertyChanged;
			// Same retry loop as add but with Delegate.Remove; removing a handler that is not
			// subscribed leaves the list as it was.
			while (true)
			{
				PropertyChangedEventHandler propertyChangedEventHandler = current;
				PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler, value);
				current = Interlocked.CompareExchange(ref _propertyChanged, updated, propertyChangedEventHandler);
				if (current == propertyChangedEventHandler)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// The JSON key is fixed here, so renaming the C# property does not change the saved format.
	/// </summary>
	[JsonProperty("autoConnect")]
	public bool AutoConnect
	{
		get
		{
			return _autoConnect;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			ChangeNotifier.SetProperty(this, ref _autoConnect, value, _propertyChanged, "AutoConnect");
		}
	}

	[JsonProperty("autoReconnect")]
	public bool AutoReconnect
	{
		get
		{
			return _autoReconnect;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			ChangeNotifier.SetProperty(this, ref _autoReconnect, value, _propertyChanged, "AutoReconnect");
		}
	}

	[JsonProperty("retryInterval")]
	public int RetryInterval
	{
		get
		{
			return _retryInterval;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			// The setter does no range check, so zero or negative values are handed on as given.
			ChangeNotifier.SetProperty(this, ref _retryInterval, value, _propertyChanged, "RetryInterval");
		}
	}
}
