/*
 * Bindable view model for one audio burst that combines server-supplied data fields with UI state
 * for note editing, playback and download selection. Bindable properties raise change notification
 * through the inherited SetProperty, and bursts sort chronologically by start time.
 */
using System;
using Common.Services;

namespace Common.Models
{
    /// <summary>
    /// Represents data encapsulation of a Burst. Contains burst 
    /// specific information such as the burst id, burst start time, stop time. duration, etc.
    /// </summary>
    public class Burst : BaseViewModel, IComparable<Burst>
    {
        /// <summary>
        /// _burst_note_box receives a copy whenever burst_note is set, so the two can differ until
        /// burst_note is set again.
        /// </summary>
        private string _burst_note;
        private string _burst_note_box;
        private bool _isApplyNoteBoxVisible;

        public ulong time_start { get; set; }
        public ulong time_end { get; set; }
        public string talker_name { get; set; }
        public ulong sender_id { get; set; }
        public int talker_priority { get; set; }
        public string sequence_id { get; set; }
        public bool? is_enc { get; set; }
        public string burst_note
        {
            get { return _burst_note; }
            set
            {
                // Resets the edit box to the new note before storing it, so any pending text in
                // the box is overwritten.
                burst_note_box = value;
                SetProperty(ref _burst_note, value);
            }
        }

        public string burst_note_box
        {
            get { return _burst_note_box; }
            set { SetProperty(ref _burst_note_box, value); }
        }

        public int burst_index { get; set; }

        public bool IsApplyNoteBoxVisible
        {
            get { return _isApplyNoteBoxVisible; }
            set
            {
                if (_isApplyNoteBoxVisible != value) SetProperty(ref _isApplyNoteBoxVisible, value);
            }
        }
        public bool isSilent { get; set; }
        private bool isPlaying = false;
        /// <summary>
        /// Measured in the same units as time_start and time_end, so 1000 to 4500 gives 3500.
        /// time_end must not precede time_start, because in an unchecked context ulong subtraction
        /// would wrap to a huge value.
        /// </summary>
        public ulong duration
        {
            get { return time_end - time_start; }
        }

        /// <summary>
        /// Starts true while isPlaying starts false, so a new burst reports itself paused and not
        /// playing.
        /// </summary>
        private bool isPaused = true;
        public bool IsPaused
        {
            get { return isPaused; }
            set
            {
                if (isPaused != value) SetProperty(ref isPaused, value);
            }
        }

        public bool IsPlaying
        {
            get { return isPlaying; }
            set
            {
                if (isPlaying != value) SetProperty(ref isPlaying, value);
            }
        }

        private bool _isPlayerControlEnabled = true;
        public bool IsPlayerControlEnabled
        {
            get { return _isPlayerControlEnabled; }
            set { SetProperty(ref _isPlayerControlEnabled, value); }
        }

        private bool _isSelectedToDownload = false;

        public bool IsSelectedToDownload
        {
            get { return _isSelectedToDownload; }
            set { SetProperty(ref _isSelectedToDownload, value); }
        }

        /// <summary>
        /// Orders by time_start only, so List.Sort puts bursts in chronological order and equal
        /// start times compare as equal. A null other throws NullReferenceException.
        /// </summary>
        public int CompareTo(Burst other)
        {
            return this.time_start.CompareTo(other.time_start);
        }

        /// <summary>
        /// The base view model requires these hooks; a burst has no commands or event subscriptions
        /// of its own.
        /// </summary>
        protected override void InitializeCommands() { }
        protected override void SubscribeToEvents() { }
    }
}
