/*
 * Holds the server's auto start flag, address, port and endpoint as a JSON-serialized object, with
 * the port defaulting to 7580 and the address and endpoint initialized by Module calls. Each
 * setter passes its field, the new value, the current handler list and the property name to
 * ChangeNotifier.SetProperty. PropertyChanged subscription uses the same lock-free
 * compare-and-swap loop as the other settings classes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json;

public class ServerSettings : INotifyPropertyChanged
{
	private PropertyChangedEventHandler _propertyChanged;

	private bool _autoStart;

	private string _address = Module.s<string>(-441733260);

	/// <summary>
	/// Used until a loaded settings file with a port key overwrites it during deserialization.
	/// </summary>
	private int _port = 7580;

	private string _endpoint = Module.r<string>(-939869324);

	public event PropertyChangedEventHandler PropertyChanged
	{
		// Retries Delegate.Combine on the latest handler list until CompareExchange installs the
		// result without another thread having changed the field in between.
		add
		{
			PropertyChangedEventHandler current = _propertyChanged;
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
		// Same loop with Delegate.Remove.
		remove
		{
			PropertyChangedEventHandler current = _propertyChanged;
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

	[JsonProperty("autoStart")]
	public bool AutoStart
	{
		get
		{
			return _autoStart;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			ChangeNotifier.SetProperty(this, ref _autoStart, value, _propertyChanged, "AutoStart");
		}
	}

	[JsonProperty("address")]
	public string Address
	{
		get
		{
			return _address;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			ChangeNotifier.SetProperty(this, ref _address, value, _propertyChanged, "Address");
		}
	}

	[JsonProperty("port")]
	public int Port
	{
		get
		{
			return _port;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			// This setter does no check against the 0 to 65535 TCP port range; any int is handed
			// on.
			ChangeNotifier.SetProperty(this, ref _port, value, _propertyChanged, "Port");
		}
	}

	[JsonProperty("endpoint")]
	public string Endpoint
	{
		get
		{
			return _endpoint;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			ChangeNotifier.SetProperty(this, ref _endpoint, value, _propertyChanged, "Endpoint");
		}
	}
}
