/*
 * Code-behind that turns actions on the bursts grid, the timeline slider, a burst's own slider and
 * a burst's note box into calls on PlayerViewModel. Each handler gets the view model from a
 * DataContext. It turns a time or pointer position into a burst index by scanning Bursts for the
 * burst whose time_start to time_end range holds that time. It then calls SetCurrentBurst,
 * SetCurrentBurstStartTime or PlaySingleBurstCommand. Several handlers index Bursts by
 * burst_index, so a burst's position in that list must equal its burst_index. One flag stops the
 * per-burst slider handler from re-entering itself.
 */
using Common;
using Common.Models;
using Microsoft.Win32;
using Player.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Player.Views
{
	/// <summary>
	/// Interaction logic for PlayerView.xaml
	/// </summary>
	public partial class PlayerView : UserControl
	{
        /// <summary>
        /// True while visualSliderOfCurrentBurst_ValueChanged runs, so the Value write inside it,
        /// which raises ValueChanged again, returns at once instead of recursing.
        /// </summary>
        private bool _isBusyVisualSliderOfCurrentBurst_ValueChanged = false;

		public PlayerView(PlayerViewModel pvm)
		{
			this.DataContext = pvm;
			this.InitializeComponent();
		}

		private void Bursts_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (bursts != null && bursts.SelectedItem != null)
			{
				PlayerViewModel pvm = bursts.DataContext as PlayerViewModel;
                if (pvm != null)
                {
                    // The grid row index is treated as the burst index; skipping it when it
                    // already matches CurrentBurst avoids calling SetCurrentBurst again for a
                    // selection that only mirrors the current burst.
                    int selectedIndex = bursts.Items.IndexOf(bursts.SelectedItem);
                    if (!(pvm.CurrentBurst != null && selectedIndex == pvm.CurrentBurst.burst_index))
                    {
                        pvm.SetCurrentBurst(selectedIndex, true);
                    }
                }

				bursts.ScrollIntoView(bursts.SelectedItem);
			}


		}

		private void bursts_LoadingRow(object sender, DataGridRowEventArgs e)
		{

			// Row headers are 1-based, so row 0 shows "1".
			e.Row.Header = (e.Row.GetIndex() + 1).ToString();


			if (e.Row.GetIndex() == 0)
			{
				// Sized once, on the first row, from the digit count: 250 items gives 3 * 10 + 10
				// = 40, and AllBurstSelector is shifted to sit 2 units right of the headers.
				bursts.RowHeaderWidth = bursts.Items.Count.ToString().Length * 10 + 10;
				AllBurstSelector.Margin = new Thickness(bursts.RowHeaderWidth + 2, 25, 0, 0);
			}
		}

		private void visualBurstsSlider_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			Slider visualBurstsSlider = sender as Slider;
			PlayerViewModel pvm;
			if (visualBurstsSlider != null && (pvm = visualBurstsSlider.DataContext as PlayerViewModel) != null)
			{
				ulong currentTime = pvm.CurrentTime;

				int newBurstIndex = -1;
				int previousBurstIndex = -1;
				// After the scan, newBurstIndex is the last burst containing the time and
				// previousBurstIndex is the last burst that ended before it.
				foreach (Burst burst in pvm.Bursts)
				{
					if (currentTime > burst.time_end)
					{
						previousBurstIndex = burst.burst_index;
					}
					if (currentTime >= burst.time_start && currentTime <= burst.time_end)
					{
						newBurstIndex = burst.burst_index;
					}
				}

				// A time in a gap snaps to the start of the burst before it, or to burst 0 if no
				// burst ended earlier: with bursts 100-200 and 300-400, time 250 becomes 100 in
				// burst 0.
				if (newBurstIndex == -1)
				{
					newBurstIndex = previousBurstIndex == -1 ? 0 : previousBurstIndex;
					currentTime = pvm.Bursts[newBurstIndex].time_start;
				}
				pvm.SetCurrentBurstStartTime(newBurstIndex, currentTime);

			}
		}

		private void GridOfOneBurst_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Grid gridOfOneBurst = sender as Grid;
			PlayerViewModel pvm;
			if (gridOfOneBurst != null && (pvm = gridOfOneBurst.DataContext as PlayerViewModel) != null)
			{
				Point point = e.GetPosition(gridOfOneBurst);
				Point p = e.GetPosition(this.TxtBlockOfMiddleSliderName);
				double startPointX = p.X - (this.visualBurstsSlider.ActualWidth / 2);
				double endPointX = startPointX + this.visualBurstsSlider.ActualWidth;
				// The two offsets cancel, so the ratio is the click X over the slider's
				// ActualWidth: X 250 on a 500-wide slider with AudioStart 1000 and CurrentAudioEnd
				// 3000 gives time 2000.
				double ratioX = point.X / (endPointX - startPointX);
				ulong currentTime = (ulong)(pvm.AudioStart + ((pvm.CurrentAudioEnd - pvm.AudioStart) * ratioX));

				int newBurstIndex = -1;
				foreach (Burst burst in pvm.Bursts)
				{
					if (currentTime >= burst.time_start && currentTime <= burst.time_end)
					{
						newBurstIndex = burst.burst_index;
						break;
					}
				}

				// Only a click that lands inside a burst plays it; clicks in gaps do nothing.
				if (newBurstIndex != -1)
				{
					pvm.PlaySingleBurstCommand.Execute(pvm.Bursts[newBurstIndex]);
				}
			}
		}

		private void BurstNoteTxtBoxName_GotFocus(object sender, RoutedEventArgs e)
		{
			Burst burst;
            PlayerViewModel pvm;
            TextBox textBox = sender as TextBox;
            if (textBox != null && (burst = textBox.DataContext as Burst) != null && (pvm = this.DataContext as PlayerViewModel) != null)
			{
				if (burst.burst_index != -1)
				{
					// Focusing a burst's note moves the position to that burst's start.
					pvm.SetCurrentBurstStartTime(burst.burst_index, pvm.Bursts[burst.burst_index].time_start);
				}
			}
		}

		private void visualBurstsSlider_DragDelta(object sender, DragDeltaEventArgs e)
		{       
            Slider visualBurstsSlider = sender as Slider;
            PlayerViewModel pvm;
			// Unlike DragCompleted, this acts only when IsBurstChangedByUser is set.
			if (visualBurstsSlider != null && (pvm = visualBurstsSlider.DataContext as PlayerViewModel) != null && pvm.IsBurstChangedByUser)
			{
				ulong currentTime = pvm.CurrentTime;

				int newBurstIndex = -1;
				int previousBurstIndex = -1;
				foreach (Burst burst in pvm.Bursts)
				{
					if (currentTime > burst.time_end)
					{
						previousBurstIndex = burst.burst_index;
					}
					if (currentTime >= burst.time_start && currentTime <= burst.time_end)
					{
						newBurstIndex = burst.burst_index;
					}
				}

				// In a gap the earlier burst is kept without snapping the time; before the first
				// burst the index stays -1 and is passed on as is.
				if (newBurstIndex == -1)
				{
					newBurstIndex = previousBurstIndex;
				}
				pvm.SetCurrentBurstStartTime(newBurstIndex, currentTime);

			}
		}

		//The code of visualBurstsSlider_DragStarted and visualBurstsSlider_DragDelta can be combined into one function 
		//but is set apart because advancement of the burtsSlider is necessary when the mouse is clicked on the slider but not if user 
		//clicked on different location on the screen after dragging the dot on the slider, so code in visualBurstsSlider_DragStarted simulates 
		//calling of visualBurstsSlider_DragDelta function in case of the slider
		private void visualBurstsSlider_DragStarted(object sender, DragStartedEventArgs e)
		{
            // Null is passed because DragDelta never reads its event args.
            visualBurstsSlider_DragDelta(sender, null);
		}

		private void visualSliderOfCurrentBurst_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!_isBusyVisualSliderOfCurrentBurst_ValueChanged)
			{
				Slider visualSliderOfCurrentBurst = sender as Slider;
				Burst burst;
				PlayerViewModel pvm;
				// Acts only when not playing and the change came from the user.
				if (visualSliderOfCurrentBurst != null && (burst = visualSliderOfCurrentBurst.DataContext as Burst) != null
					&& (pvm = this.DataContext as PlayerViewModel) != null && !pvm.IsPlaying && pvm.IsBurstChangedByUser)
				{
					_isBusyVisualSliderOfCurrentBurst_ValueChanged = true;
					if (pvm.CurrentBurst == null || burst.burst_index == pvm.CurrentBurst.burst_index)
					{
						double newVal = visualSliderOfCurrentBurst.Value;
						int idx = burst.burst_index;
						// The value is taken as a fraction of the slider's span: value 25 on a
						// 0-100 slider over a burst from 1000 to 2000 gives time 1250.
						double ratio = newVal / (visualSliderOfCurrentBurst.Maximum - visualSliderOfCurrentBurst.Minimum);
						double currentTime = burst.time_start + ratio * (burst.time_end - burst.time_start);
						pvm.SetCurrentBurstStartTime(idx, (ulong)currentTime);
						// Writes the dragged value back after the view model call; the busy flag
						// makes the ValueChanged this raises return immediately.
						visualSliderOfCurrentBurst.Value = newVal;
					}
					_isBusyVisualSliderOfCurrentBurst_ValueChanged = false;
				}
			}
		}
    }
}
