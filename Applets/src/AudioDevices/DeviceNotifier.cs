/*
 * Keeps two live lists of audio endpoints, one for playback (render) and one for recording
 * (capture), and keeps them current from Windows endpoint notifications. RefreshDevices rebuilds
 * both lists from a full enumeration, and the callbacks then add, remove or update single entries
 * in place. Each entry is keyed by a Guid taken from the fifth dot-separated segment of the
 * endpoint ID string. Every change raises a per-device event first and then a coarser list-changed
 * event for the side that changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System.Runtime.CompilerServices;

public class DeviceNotifier : IMMNotificationClient
{
	/// <summary>
	/// Used both for the full enumeration and for resolving the ID strings that the notification
	/// callbacks pass in.
	/// </summary>
	private readonly MMDeviceEnumerator devEnum;

	/// <summary>
	/// Rebuilt by RefreshRenderDevices and then patched in place by the callbacks. The property
	/// returns this same instance, so holders of it see later changes.
	/// </summary>
	private readonly ICollection<NamedItem> renderDevices = new List<NamedItem>();

	private readonly ICollection<NamedItem> captureDevices = new List<NamedItem>();

	public ICollection<NamedItem> RenderDevices
	{
		get
		{
			return this.renderDevices;
		}
	}

	public ICollection<NamedItem> CaptureDevices
	{
		get
		{
			return this.captureDevices;
		}
	}

	/// <summary>
	/// Raised only for render-side changes. Capture-side changes raise CaptureDevicesChanged
	/// instead, in each case after the per-device event.
	/// </summary>
	public event EventHandler DevicesChanged;

	public event EventHandler CaptureDevicesChanged;

	public event EventHandler<NamedItem> RenderDeviceAdded;

	public event EventHandler<NamedItem> CaptureDeviceAdded;

	public event EventHandler<NamedItem> RenderDeviceRemoved;

	public event EventHandler<NamedItem> CaptureDeviceRemoved;

	public event EventHandler<NamedItem> RenderDeviceStateChanged;

	public event EventHandler<NamedItem> CaptureDeviceStateChanged;

	/// <summary>
	/// Registering here means callbacks can reach the lists before RefreshDevices has run. In that
	/// case they append to an empty list that has no placeholder entry.
	/// </summary>
	public DeviceNotifier()
	{
		this.devEnum = new MMDeviceEnumerator();
		this.devEnum.RegisterEndpointNotificationCallback(this);
	}

	public void RefreshDevices()
	{
		this.RefreshRenderDevices();
		this.RefreshCaptureDevices();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void RefreshRenderDevices()
	{
		// The list is cleared before the placeholder goes in, so the placeholder always sits at
		// index 0 after a refresh.
		this.renderDevices.Clear();
		this.renderDevices.Add(new NamedItem
		{
			Name = "<disabled>",
			Id = new Guid?(Guid.Empty),
			SuppressSuffix = true
		});
		// DeviceState.All includes inactive endpoints, so these are listed too, with
		// SuppressSuffix false. SuppressSuffix is true only for Active ones.
		using (IEnumerator<MMDevice> enumerator = this.devEnum.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.All).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				MMDevice mmdevice = enumerator.Current;
				try
				{
					// Splits the ID on '.' and parses segment [4] as a Guid. If there are fewer
					// than five segments or the text is not a Guid, the exception is caught and
					// only that device is skipped.
					Guid id = Guid.Parse(mmdevice.ID.Split(new char[]
					{
						'.'
					})[4]);
					this.renderDevices.Add(new NamedItem
					{
						Name = mmdevice.FriendlyName,
						Id = new Guid?(id),
						SuppressSuffix = (mmdevice.State == DeviceState.Active)
					});
				}
				catch (Exception)
				{
				}
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void RefreshCaptureDevices()
	{
		// Same steps as RefreshRenderDevices, applied to capture endpoints and the capture list.
		this.captureDevices.Clear();
		this.captureDevices.Add(new NamedItem
		{
			Name = "<disabled>",
			Id = new Guid?(Guid.Empty),
			SuppressSuffix = true
		});
		using (IEnumerator<MMDevice> enumerator = this.devEnum.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.All).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				MMDevice mmdevice = enumerator.Current;
				try
				{
					Guid id = Guid.Parse(mmdevice.ID.Split(new char[]
					{
						'.'
					})[4]);
					this.captureDevices.Add(new NamedItem
					{
						Name = mmdevice.FriendlyName,
						Id = new Guid?(id),
						SuppressSuffix = (mmdevice.State == DeviceState.Active)
					});
				}
				catch (Exception)
				{
				}
			}
		}
	}

	/// <summary>
	/// Builds the entry the same way a refresh does and appends it without checking whether that
	/// Guid is already listed. A flow that is neither Render nor Capture changes nothing and raises
	/// nothing.
	/// </summary>
	public void OnDeviceAdded(string deviceId)
	{
		MMDevice device = this.devEnum.GetDevice(deviceId);
		Guid deviceGuid = Guid.Parse(device.ID.Split(new char[]
		{
			'.'
		})[4]);
		NamedItem audioDevice = new NamedItem
		{
			Name = device.FriendlyName,
			Id = new Guid?(deviceGuid),
			SuppressSuffix = (device.State == DeviceState.Active)
		};
		if (device.DataFlow == DataFlow.Render)
		{
			this.renderDevices.Add(audioDevice);
			EventHandler<NamedItem> eventHandler2 = this.RenderDeviceAdded;
			if (eventHandler2 != null)
			{
				eventHandler2(this, audioDevice);
			}
			EventHandler eventHandler = this.DevicesChanged;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, EventArgs.Empty);
			return;
		}
		else
		{
			if (device.DataFlow == DataFlow.Capture)
			{
				this.captureDevices.Add(audioDevice);
				EventHandler<NamedItem> eventHandler4 = this.CaptureDeviceAdded;
				if (eventHandler4 != null)
				{
					eventHandler4(this, audioDevice);
				}
				EventHandler eventHandler3 = this.CaptureDevicesChanged;
				if (eventHandler3 == null)
				{
					return;
				}
				eventHandler3(this, EventArgs.Empty);
			}
			return;
		}
	}

	public void OnDeviceRemoved(string deviceId)
	{
		MMDevice device = this.devEnum.GetDevice(deviceId);
		Guid deviceGuid = Guid.Parse(device.ID.Split(new char[]
		{
			'.'
		})[4]);
		// Any flow other than Capture is looked up in the render list.
		ICollection<NamedItem> devices = (device.DataFlow == DataFlow.Capture) ? this.captureDevices : this.renderDevices;
		NamedItem audioDevice = devices.FirstOrDefault((NamedItem x) => x.Id == deviceGuid);
		// A device not found in its list is ignored, and no events fire.
		if (audioDevice == null)
		{
			return;
		}
		if (device.DataFlow == DataFlow.Render)
		{
			this.renderDevices.Remove(audioDevice);
			EventHandler<NamedItem> eventHandler2 = this.RenderDeviceRemoved;
			if (eventHandler2 != null)
			{
				eventHandler2(this, audioDevice);
			}
			EventHandler eventHandler = this.DevicesChanged;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
			return;
		}
		if (device.DataFlow == DataFlow.Capture)
		{
			this.captureDevices.Remove(audioDevice);
			EventHandler<NamedItem> eventHandler4 = this.CaptureDeviceRemoved;
			if (eventHandler4 != null)
			{
				eventHandler4(this, audioDevice);
			}
			EventHandler eventHandler3 = this.CaptureDevicesChanged;
			if (eventHandler3 == null)
			{
				return;
			}
			eventHandler3(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Acts as an update-or-insert. A known Guid gets its SuppressSuffix updated and a StateChanged
	/// event, while an unknown Guid is added and raises an Added event. Either way, the side's
	/// list-changed event follows.
	/// </summary>
	public void OnDeviceStateChanged(string deviceId, DeviceState newState)
	{
		MMDevice device = this.devEnum.GetDevice(deviceId);
		Guid deviceGuid = Guid.Parse(device.ID.Split(new char[]
		{
			'.'
		})[4]);
		if (device.DataFlow == DataFlow.Render)
		{
			NamedItem audioDevice = this.renderDevices.FirstOrDefault((NamedItem x) => x.Id == deviceGuid);
			if (audioDevice == null)
			{
				NamedItem audioDevice2 = new NamedItem
				{
					Name = device.FriendlyName,
					Id = new Guid?(deviceGuid),
					SuppressSuffix = (device.State == DeviceState.Active)
				};
				this.renderDevices.Add(audioDevice2);
				EventHandler<NamedItem> eventHandler2 = this.RenderDeviceAdded;
				if (eventHandler2 != null)
				{
					eventHandler2(this, audioDevice2);
				}
			}
			else
			{
				// An existing entry takes its flag from newState, while a newly created entry
				// reads device.State.
				audioDevice.SuppressSuffix = (newState == DeviceState.Active);
				EventHandler<NamedItem> eventHandler3 = this.RenderDeviceStateChanged;
				if (eventHandler3 != null)
				{
					eventHandler3(this, audioDevice);
				}
			}
			EventHandler eventHandler = this.DevicesChanged;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}
		else if (device.DataFlow == DataFlow.Capture)
		{
			// Mirrors the render branch, with the if/else order swapped.
			NamedItem audioDevice3 = this.captureDevices.FirstOrDefault((NamedItem x) => x.Id == deviceGuid);
			if (audioDevice3 != null)
			{
				audioDevice3.SuppressSuffix = (newState == DeviceState.Active);
				EventHandler<NamedItem> eventHandler6 = this.CaptureDeviceStateChanged;
				if (eventHandler6 != null)
				{
					eventHandler6(this, audioDevice3);
				}
			}
			else
			{
				NamedItem audioDevice4 = new NamedItem
				{
					Name = device.FriendlyName,
					Id = new Guid?(deviceGuid),
					SuppressSuffix = (device.State == DeviceState.Active)
				};
				this.captureDevices.Add(audioDevice4);
				EventHandler<NamedItem> eventHandler5 = this.CaptureDeviceAdded;
				if (eventHandler5 != null)
				{
					eventHandler5(this, audioDevice4);
				}
			}
			EventHandler eventHandler4 = this.CaptureDevicesChanged;
			if (eventHandler4 != null)
			{
				eventHandler4(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Default-device changes and property changes, such as a rename, leave the lists untouched, so
	/// names stay as they were when each entry was added.
	/// </summary>
	public void OnDefaultDeviceChanged(DataFlow dataFlow, Role deviceRole, string defaultDeviceId)
	{
	}

	public void OnPropertyValueChanged(string deviceId, PropertyKey propertyKey)
	{
	}
}
