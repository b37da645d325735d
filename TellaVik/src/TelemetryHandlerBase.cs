/*
 * Adds property-change notification for telemetry handlers. SetProperty compares the new value
 * with the backing field, and only when they differ raises PropertyChanging, writes the field,
 * then raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TellaVik.Packets;

namespace TellaVik
{
	public abstract class TelemetryHandlerBase : INotifyPropertyChanged, INotifyPropertyChanging
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public event PropertyChangingEventHandler PropertyChanging;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void OnPropertyChanging([CallerMemberName] string propertyName = "")
		{
			PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
		}

		protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			// A null on exactly one side counts as a change. Two nulls never do. Otherwise Equals
			// decides, so an equal value raises no events and returns false.
			if ((value != null && !value.Equals(field)) || (value == null && field != null) || (value != null && field == null))
			{
				OnPropertyChanging(propertyName);
				field = value;
				OnPropertyChanged(propertyName);
				return true;
			}

			return false;
		}
	}
}
