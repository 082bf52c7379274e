/*
 * Keeps lists of capture and render audio endpoints from NAudio's MMDeviceEnumerator and updates
 * them as the system reports endpoint changes through IMMNotificationClient. RefreshDevices
 * rebuilds both lists from scratch. The add, remove and state-change callbacks edit single
 * entries, matching them by a GUID cut from the endpoint ID. Each change raises a flow-specific
 * event plus a general one: DevicesChanged for render, EnumerationChanged for capture.
 * Default-device and property notifications are ignored.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

public class AudioDeviceMonitor : IMMNotificationClient
{
  private readonly MMDeviceEnumerator _enumerator;
  private readonly ICollection<TaggedIdentifier> _captureDevices = new List<TaggedIdentifier>();
  private readonly ICollection<TaggedIdentifier> _renderDevices = new List<TaggedIdentifier>();

  /// <summary>
  /// Returns the live list, not a copy, so its contents change under the caller whenever a
  /// notification arrives.
  /// </summary>
  public ICollection<TaggedIdentifier> CaptureDevices => this._captureDevices;

  public ICollection<TaggedIdentifier> RenderDevices => this._renderDevices;

  public event EventHandler DevicesChanged;

  public event EventHandler EnumerationChanged;

  public event EventHandler<TaggedIdentifier> CaptureDeviceAdded;

  public event EventHandler<TaggedIdentifier> RenderDeviceAdded;

  public event EventHandler<TaggedIdentifier> CaptureDeviceRemoved;

  public event EventHandler<TaggedIdentifier> RenderDeviceRemoved;

  public event EventHandler<TaggedIdentifier> CaptureDeviceStateChanged;

  public event EventHandler<TaggedIdentifier> RenderDeviceStateChanged;

  /// <summary>
  /// Both lists are loaded before registering for notifications, so callbacks only start once the
  /// lists are filled.
  /// </summary>
  public AudioDeviceMonitor()
  {
    this._enumerator = new MMDeviceEnumerator();
    this.RefreshDevices();
    this._enumerator.RegisterEndpointNotificationCallback(this);
  }

  /// <summary>
  /// Rebuilds both lists without raising any event, so subscribers are not told about the new
  /// contents.
  /// </summary>
  public void RefreshDevices()
  {
    this.LoadRenderDevices();
    this.LoadCaptureDevices();
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void LoadCaptureDevices()
  {
    this._captureDevices.Clear();
    // Each rebuild starts with a fixed first entry whose Identifier is Guid.Empty and
    // IsSuffixSuppressed is true, so the list holds at least one entry even with no devices.
    this._captureDevices.Add(new TaggedIdentifier()
    {
      Label = Module.s<string>(-105978339),
      Identifier = Guid.Empty,
      IsSuffixSuppressed = true
    });
    // DeviceState.All includes disabled, unplugged and absent endpoints; IsSuffixSuppressed is
    // true only for those active at load time.
    foreach (MMDevice endpoint in this._enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.All))
    {
      try
      {
        // An ID such as {0.0.1.00000000}.{guid} splits on dots into {0, 0, 1, 00000000} and
        // {guid}, and part 4 is parsed with its braces. An ID with fewer parts or a non-GUID part
        // throws, and the empty catch leaves that endpoint out.
        Guid result = Guid.Parse(endpoint.ID.Split('.')[4]);
        TaggedIdentifier coreAudioDevice = new TaggedIdentifier()
        {
          Label = endpoint.FriendlyName,
          Identifier = result,
          IsSuffixSuppressed = endpoint.State == DeviceState.Active
        };
        this._captureDevices.Add(coreAudioDevice);
      }
      catch (Exception ex)
      {
      }
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void LoadRenderDevices()
  {
    this._renderDevices.Clear();
    this._renderDevices.Add(new TaggedIdentifier()
    {
      Label = Module.r<string>(-991010844),
      Identifier = Guid.Empty,
      IsSuffixSuppressed = true
    });
    // Same steps as LoadCaptureDevices, for DataFlow.Render.
    foreach (MMDevice endpoint in this._enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.All))
    {
      try
      {
        Guid result = Guid.Parse(endpoint.ID.Split('.')[4]);
        TaggedIdentifier coreAudioDevice = new TaggedIdentifier()
        {
          Label = endpoint.FriendlyName,
          Identifier = result,
          IsSuffixSuppressed = endpoint.State == DeviceState.Active
        };
        this._renderDevices.Add(coreAudioDevice);
      }
      catch (Exception ex)
      {
      }
    }
  }

  /// <summary>
  /// Appends a new entry without checking for one with the same GUID; a flow other than Render or
  /// Capture changes nothing and raises no event.
  /// </summary>
  public void OnDeviceAdded(string deviceId)
  {
    MMDevice device = this._enumerator.GetDevice(deviceId);
    Guid result = Guid.Parse(device.ID.Split('.')[4]);
    TaggedIdentifier coreAudioDevice = new TaggedIdentifier()
    {
      Label = device.FriendlyName,
      Identifier = result,
      IsSuffixSuppressed = device.State == DeviceState.Active
    };
    if (device.DataFlow == DataFlow.Render)
    {
      this._renderDevices.Add(coreAudioDevice);
      this.RenderDeviceAdded?.Invoke(this, coreAudioDevice);
      this.DevicesChanged?.Invoke(this, EventArgs.Empty);
    }
    else
    {
      if (device.DataFlow != DataFlow.Capture)
        return;
      this._captureDevices.Add(coreAudioDevice);
      this.CaptureDeviceAdded?.Invoke(this, coreAudioDevice);
      this.EnumerationChanged?.Invoke(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// Finds the entry by GUID; if none matches, such as an endpoint skipped at load time, it returns
  /// without raising any event.
  /// </summary>
  public void OnDeviceRemoved(string deviceId)
  {
    MMDevice device = this._enumerator.GetDevice(deviceId);
    Guid deviceGuid = Guid.Parse(device.ID.Split('.')[4]);
    if (device.DataFlow == DataFlow.Render)
    {
      TaggedIdentifier coreAudioDevice = this._renderDevices.FirstOrDefault<TaggedIdentifier>(e => e.Identifier == deviceGuid);
      if (coreAudioDevice == null)
        return;
      this._renderDevices.Remove(coreAudioDevice);
      this.RenderDeviceRemoved?.Invoke(this, coreAudioDevice);
      this.DevicesChanged?.Invoke(this, EventArgs.Empty);
    }
    else
    {
      if (device.DataFlow != DataFlow.Capture)
        return;
      TaggedIdentifier coreAudioDevice = this._captureDevices.FirstOrDefault<TaggedIdentifier>(e => e.Identifier == deviceGuid);
      if (coreAudioDevice == null)
        return;
      this._captureDevices.Remove(coreAudioDevice);
      this.CaptureDeviceRemoved?.Invoke(this, coreAudioDevice);
      this.EnumerationChanged?.Invoke(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// An unlisted device is added and reported through the Added event, not StateChanged. A listed
  /// one only has IsSuffixSuppressed reset from newState, true only for Active. The general change
  /// event follows in both cases.
  /// </summary>
  public void OnDeviceStateChanged(string deviceId, DeviceState newState)
  {
    MMDevice device = this._enumerator.GetDevice(deviceId);
    Guid deviceGuid = Guid.Parse(device.ID.Split('.')[4]);
    if (device.DataFlow == DataFlow.Render)
    {
      TaggedIdentifier coreAudioDevice = this._renderDevices.FirstOrDefault<TaggedIdentifier>(e => e.Identifier == deviceGuid);
      if (coreAudioDevice == null)
      {
        TaggedIdentifier newDevice = new TaggedIdentifier()
        {
          Label = device.FriendlyName,
          Identifier = deviceGuid,
          IsSuffixSuppressed = device.State == DeviceState.Active
        };
        this._renderDevices.Add(newDevice);
        this.RenderDeviceAdded?.Invoke(this, newDevice);
      }
      else
      {
        coreAudioDevice.IsSuffixSuppressed = newState == DeviceState.Active;
        this.RenderDeviceStateChanged?.Invoke(this, coreAudioDevice);
      }
      this.DevicesChanged?.Invoke(this, EventArgs.Empty);
    }
    else
    {
      if (device.DataFlow != DataFlow.Capture)
        return;
      TaggedIdentifier coreAudioDevice = this._captureDevices.FirstOrDefault<TaggedIdentifier>(e => e.Identifier == deviceGuid);
      if (coreAudioDevice == null)
      {
        TaggedIdentifier newDevice = new TaggedIdentifier()
        {
          Label = device.FriendlyName,
          Identifier = deviceGuid,
          IsSuffixSuppressed = device.State == DeviceState.Active
        };
        this._captureDevices.Add(newDevice);
        this.CaptureDeviceAdded?.Invoke(this, newDevice);
      }
      else
      {
        coreAudioDevice.IsSuffixSuppressed = newState == DeviceState.Active;
        this.CaptureDeviceStateChanged?.Invoke(this, coreAudioDevice);
      }
      this.EnumerationChanged?.Invoke(this, EventArgs.Empty);
    }
  }

  public void OnDefaultDeviceChanged(DataFlow dataFlow, Role deviceRole, string defaultDeviceId)
  {
  }

  public void OnPropertyValueChanged(string deviceId, PropertyKey propertyKey)
  {
  }
}
