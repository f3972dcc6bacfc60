/*
 * View-bound row describing one shift entry for display. Only IsShiftDayVisible and
 * ShiftDayColumnWidth raise PropertyChanged, and only when the new value differs, so the bound UI
 * refreshes for those two alone. Changes to the other properties do not notify bindings.
 */
using Microcharts;
using SkiaSharp;
using System;
using TimeZoneConverter;
using Microsoft.Maui.Graphics;
using Color = Microsoft.Maui.Graphics.Color;
using Microcharts.Maui;
using System.ComponentModel;

namespace Zentatec.Models
{
    public class UserShift : INotifyPropertyChanged
    {
        public long RowId { get; set; }
        public string ScheduleName { get; set; }
        public string Day { get; set; }
        public string Index { get; set; }
        public string ShiftStart { get; set; }
        public string ShiftEnd { get; set; }
        public string WorkingHours { get; set; }
        public string ShiftDay { get; set; }


        public bool _isShiftDayVisible;

        public bool IsShiftDayVisible
        {
            get { return _isShiftDayVisible; }
            set
            {
                if (_isShiftDayVisible != value)
                {
                    _isShiftDayVisible = value;
                    OnPropertyChanged(nameof(IsShiftDayVisible));
                }
            }
        }
        public Microsoft.Maui.Graphics.Color ShiftDayColor { get; set; }
        /// <summary>
        /// Defaults to a 2-star width, which gives this column twice the share of a 1-star column
        /// in the same Grid.
        /// </summary>
        public GridLength _shiftDayColumnWidth = new GridLength(2, GridUnitType.Star);
        public GridLength ShiftDayColumnWidth
        {
            get { return _shiftDayColumnWidth; }
            set
            {
                // GridLength is a struct, so Equals compares both value and unit type; for
                // example, 2 Star and 2 Absolute differ and raise a notification.
                if (!_shiftDayColumnWidth.Equals(value))
                {
                    _shiftDayColumnWidth = value;
                    OnPropertyChanged(nameof(ShiftDayColumnWidth));
                }
            }
        }

        public UserShift()
        { }
        /// <summary>
        /// IsShiftDayVisible is set through its property, but nothing can have subscribed yet, so
        /// no notification is delivered. ShiftStart, ScheduleName and RowId are left null or zero.
        /// </summary>
        public UserShift(string index, string shiftDay, string day, string shiftEnd, string workingHours, bool isShiftDayVisible, Microsoft.Maui.Graphics.Color shiftDayColor)
        {

            Index = index;
            ShiftDay = shiftDay;
            Day = day;
            ShiftEnd = shiftEnd;
            WorkingHours = workingHours;
            IsShiftDayVisible = isShiftDayVisible;
            ShiftDayColor = shiftDayColor;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
