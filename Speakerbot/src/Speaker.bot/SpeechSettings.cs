/*
 * Holds speech options as a JSON-serialized object: a flag that defaults to true and an observable
 * list of Character rewards. The flag's setter goes through ChangeNotifier.SetProperty with the
 * current handler list. The list reports its own additions and removals through
 * ObservableCollection's change events. PropertyChanged subscription uses a lock-free
 * compare-and-swap loop.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json;

public class SpeechSettings : INotifyPropertyChanged
{
	private PropertyChangedEventHandler _propertyChanged;

	/// <summary>
	/// Starts as true, so a settings file without a speakGeneric key leaves it on.
	/// </summary>
	private bool _speakGeneric = true;

	/// <summary>
	/// Starts as an empty collection so the property is not null on a fresh object; by default
	/// Json.NET adds loaded items to an existing collection rather than replacing it.
	/// </summary>
	private ObservableCollection<Character> _rewards = new ObservableCollection<Character>();

	public event PropertyChangedEventHandler PropertyChanged
	{
		add
		{
			// Compare-and-swap retry until the combined handler is installed over an unchanged
			// snapshot.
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

	[JsonProperty("speakGeneric")]
	public bool SpeakGeneric
	{
		get
		{
			return _speakGeneric;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			ChangeNotifier.SetProperty(this, ref _speakGeneric, value, _propertyChanged, "SpeakGeneric");
		}
	}

	[JsonProperty("rewards")]
	public ObservableCollection<Character> Rewards
	{
		get
		{
			return _rewards;
		}
		set
		{
			// Plain assignment, not routed through ChangeNotifier.SetProperty.
			_rewards = value;
		}
	}
}
