/*
 * Alarm levels a sensor can be in, from none to high.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using GarreTro.Core.Services;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using GarreTro.Core.Resx;
namespace GarreTro.Core.SensorContract
{
    public enum AlarmState { None, Timeout, TWA, Pre, High };
}
