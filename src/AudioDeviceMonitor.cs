using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

public class AudioDeviceMonitor : IMMNotificationClient
{
  private readonly MMDeviceEnumerator _enumerator;
  private readonly ICollection<TaggedIdentifier> _captureDevices = (ICollection<TaggedIdentifier>) new List<TaggedIdentifier>();
  private readonly ICollection<TaggedIdentifier> _renderDevices = (ICollection<TaggedIdentifier>) new List<TaggedIdentifier>();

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

  public AudioDeviceMonitor()
  {
    this._enumerator = new MMDeviceEnumerator();
    this.RefreshDevices();
    this._enumerator.RegisterEndpointNotificationCallback((IMMNotificationClient) this);
  }

  public void RefreshDevices()
  {
    this.LoadRenderDevices();
    this.LoadCaptureDevices();
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void LoadCaptureDevices()
  {
    this._captureDevices.Clear();
    this._captureDevices.Add(new TaggedIdentifier()
    {
      Label = Module.s<string>(-105978339),
      Identifier = new Guid?(Guid.Empty),
      IsSuffixSuppressed = true
    });
    foreach (MMDevice endpoint in this._enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.All))
    {
      try
      {
        Guid result = Guid.Parse(endpoint.ID.Split('.')[4]);
        TaggedIdentifier coreAudioDevice = new TaggedIdentifier()
        {
          Label = endpoint.FriendlyName,
          Identifier = new Guid?(result),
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
      Identifier = new Guid?(Guid.Empty),
      IsSuffixSuppressed = true
    });
    foreach (MMDevice endpoint in this._enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.All))
    {
      try
      {
        Guid result = Guid.Parse(endpoint.ID.Split('.')[4]);
        TaggedIdentifier coreAudioDevice = new TaggedIdentifier()
        {
          Label = endpoint.FriendlyName,
          Identifier = new Guid?(result),
          IsSuffixSuppressed = endpoint.State == DeviceState.Active
        };
        this._renderDevices.Add(coreAudioDevice);
      }
      catch (Exception ex)
      {
      }
    }
  }

  public void OnDeviceAdded(string deviceId)
  {
    MMDevice device = this._enumerator.GetDevice(deviceId);
    Guid result = Guid.Parse(device.ID.Split('.')[4]);
    TaggedIdentifier coreAudioDevice = new TaggedIdentifier()
    {
      Label = device.FriendlyName,
      Identifier = new Guid?(result),
      IsSuffixSuppressed = device.State == DeviceState.Active
    };
    if (device.DataFlow == DataFlow.Render)
    {
      this._renderDevices.Add(coreAudioDevice);
      EventHandler<TaggedIdentifier> renderDeviceAdded = this.RenderDeviceAdded;
      if (renderDeviceAdded != null)
        renderDeviceAdded((object) this, coreAudioDevice);
      EventHandler devicesChanged = this.DevicesChanged;
      if (devicesChanged == null)
        return;
      devicesChanged((object) this, EventArgs.Empty);
    }
    else
    {
      if (device.DataFlow != DataFlow.Capture)
        return;
      this._captureDevices.Add(coreAudioDevice);
      EventHandler<TaggedIdentifier> captureDeviceAdded = this.CaptureDeviceAdded;
      if (captureDeviceAdded != null)
        captureDeviceAdded((object) this, coreAudioDevice);
      EventHandler enumerationChanged = this.EnumerationChanged;
      if (enumerationChanged == null)
        return;
      enumerationChanged((object) this, EventArgs.Empty);
    }
  }

  public void OnDeviceRemoved(string deviceId)
  {
    MMDevice device = this._enumerator.GetDevice(deviceId);
    Guid deviceGuid = Guid.Parse(device.ID.Split('.')[4]);
    if (device.DataFlow == DataFlow.Render)
    {
      TaggedIdentifier coreAudioDevice = this._renderDevices.FirstOrDefault<TaggedIdentifier>((Func<TaggedIdentifier, bool>) (e => e.Identifier == deviceGuid));
      if (coreAudioDevice == null)
        return;
      this._renderDevices.Remove(coreAudioDevice);
      EventHandler<TaggedIdentifier> renderDeviceRemoved = this.RenderDeviceRemoved;
      if (renderDeviceRemoved != null)
        renderDeviceRemoved((object) this, coreAudioDevice);
      EventHandler devicesChanged = this.DevicesChanged;
      if (devicesChanged == null)
        return;
      devicesChanged((object) this, EventArgs.Empty);
    }
    else
    {
      if (device.DataFlow != DataFlow.Capture)
        return;
      TaggedIdentifier coreAudioDevice = this._captureDevices.FirstOrDefault<TaggedIdentifier>((Func<TaggedIdentifier, bool>) (e => e.Identifier == deviceGuid));
      if (coreAudioDevice == null)
        return;
      this._captureDevices.Remove(coreAudioDevice);
      EventHandler<TaggedIdentifier> captureDeviceRemoved = this.CaptureDeviceRemoved;
      if (captureDeviceRemoved != null)
        captureDeviceRemoved((object) this, coreAudioDevice);
      EventHandler enumerationChanged = this.EnumerationChanged;
      if (enumerationChanged == null)
        return;
      enumerationChanged((object) this, EventArgs.Empty);
    }
  }

  public void OnDeviceStateChanged(string deviceId, DeviceState newState)
  {
    MMDevice device = this._enumerator.GetDevice(deviceId);
    Guid deviceGuid = Guid.Parse(device.ID.Split('.')[4]);
    if (device.DataFlow == DataFlow.Render)
    {
      TaggedIdentifier coreAudioDevice1 = this._renderDevices.FirstOrDefault<TaggedIdentifier>((Func<TaggedIdentifier, bool>) (e => e.Identifier == deviceGuid));
      if (coreAudioDevice1 == null)
      {
        TaggedIdentifier coreAudioDevice2 = new TaggedIdentifier()
        {
          Label = device.FriendlyName,
          Identifier = new Guid?(deviceGuid),
          IsSuffixSuppressed = device.State == DeviceState.Active
        };
        this._renderDevices.Add(coreAudioDevice2);
        EventHandler<TaggedIdentifier> renderDeviceAdded = this.RenderDeviceAdded;
        if (renderDeviceAdded != null)
          renderDeviceAdded((object) this, coreAudioDevice2);
      }
      else
      {
        coreAudioDevice1.IsSuffixSuppressed = newState == DeviceState.Active;
        EventHandler<TaggedIdentifier> deviceStateChanged = this.RenderDeviceStateChanged;
        if (deviceStateChanged != null)
          deviceStateChanged((object) this, coreAudioDevice1);
      }
      EventHandler devicesChanged = this.DevicesChanged;
      if (devicesChanged == null)
        return;
      devicesChanged((object) this, EventArgs.Empty);
    }
    else
    {
      if (device.DataFlow != DataFlow.Capture)
        return;
      TaggedIdentifier coreAudioDevice3 = this._captureDevices.FirstOrDefault<TaggedIdentifier>((Func<TaggedIdentifier, bool>) (e => e.Identifier == deviceGuid));
      if (coreAudioDevice3 == null)
      {
        TaggedIdentifier coreAudioDevice4 = new TaggedIdentifier()
        {
          Label = device.FriendlyName,
          Identifier = new Guid?(deviceGuid),
          IsSuffixSuppressed = device.State == DeviceState.Active
        };
        this._captureDevices.Add(coreAudioDevice4);
        EventHandler<TaggedIdentifier> captureDeviceAdded = this.CaptureDeviceAdded;
        if (captureDeviceAdded != null)
          captureDeviceAdded((object) this, coreAudioDevice4);
      }
      else
      {
        coreAudioDevice3.IsSuffixSuppressed = newState == DeviceState.Active;
        EventHandler<TaggedIdentifier> captureDeviceStateChanged = this.CaptureDeviceStateChanged;
        if (captureDeviceStateChanged != null)
          captureDeviceStateChanged((object) this, coreAudioDevice3);
      }
      EventHandler enumerationChanged = this.EnumerationChanged;
      if (enumerationChanged == null)
        return;
      enumerationChanged((object) this, EventArgs.Empty);
    }
  }

  public void OnDefaultDeviceChanged(DataFlow dataFlow, Role deviceRole, string defaultDeviceId)
  {
  }

  public void OnPropertyValueChanged(string deviceId, PropertyKey propertyKey)
  {
  }
}
