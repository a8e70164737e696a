/*
 * WPF tile that shows one icon and supports clicking, dragging for reordering, or acting as an
 * "add" button. A click toggles selection and raises Selezione, or raises NewIconRequest in add
 * mode. Pressing the left button while moving starts a drag that carries the control itself under
 * the key "Object". A drop on another tile raises Riordinamento on the target, with the dragged
 * tile in IconeStarlightArgs.Sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ImxGate.UserControls
{
	/// <summary>
	/// Interaction logic for CtlIconaStarlight.xaml
	/// </summary>
	public partial class CtlIconaStarlight : UserControl
	{
		/// <summary>
		/// When true, the tile shows a fixed image and clicks request a new icon instead of
		/// toggling selection.
		/// </summary>
		private bool IsAddButton = false;

		public class IconeStarlightArgs : EventArgs
		{
			public CtlIconaStarlight Sender;
		}

		private bool _selected = false;
		public Cls.ClsIconaStarlight icona { get; }
		public event EventHandler Selezione;
		public event EventHandler NewIconRequest;
		public event EventHandler Riordinamento;

		/// <summary>
		/// Selecting sets the TitleBrush background at 0.7 opacity; deselecting clears the
		/// background and restores full opacity.
		/// </summary>
		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				_selected = value;
				if (value)
				{
					Border.Background = (Brush)FindResource("TitleBrush");
					Border.Opacity = .7;
				}
				else
				{
					Border.Background = null;
					Border.Opacity = 1;
				}
			}
		}

		public CtlIconaStarlight(Cls.ClsIconaStarlight icona, bool StatickAddButton = false)
		{
			InitializeComponent();
			this.icona = icona;
			IsAddButton = StatickAddButton;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (IsAddButton)
			{
				ImgIcona.Source = Cls.ClsApplication.LoadImageFromPath("/Img/IconeStarlight5/add_64px.png");
				return;
			}
			ImgIcona.Source = Cls.ClsApplication.LoadImageFromPath("/Img/IconeStarlight5/" + icona.ImgPath);
		}

		private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (IsAddButton)
			{
				// NewIconRequest is raised without a null check, so add-mode tiles need a
				// subscriber.
				NewIconRequest(this, new EventArgs());
				return;
			}
			// With no Selezione subscriber, a click leaves Selected unchanged.
			if (Selezione == null) return;
			Selected = !Selected;
			Selezione(this, new EventArgs());
		}

		private void UserControl_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				// Empty and Add tiles never start a drag.
				if (icona.icona == Cls.ClsIconaStarlight.eTipoPulsante.Empty || icona.icona == Cls.ClsIconaStarlight.eTipoPulsante.Add) { return; }
				base.OnMouseMove(e);
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					Selected = true;
					DataObject data = new DataObject();
					// The "Object" key must match the lookup in OnDrop.
					data.SetData("Object", this);
					if (icona.icona != Cls.ClsIconaStarlight.eTipoPulsante.Add && icona.icona != Cls.ClsIconaStarlight.eTipoPulsante.Empty)
					{
						DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
					}
					else
					{   //Non può essere spostato
						DragDrop.DoDragDrop(this, data, DragDropEffects.None);
					}
				}
			}
			catch (Exception) { }
		}

		protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
		{
			base.OnGiveFeedback(e);
			// Setting Handled keeps WPF from replacing these cursors with its default drag
			// cursors.
			if (e.Effects.HasFlag(DragDropEffects.Copy))
			{
				Mouse.SetCursor(Cursors.Cross);
			}
			else if (e.Effects.HasFlag(DragDropEffects.Move))
			{
				Mouse.SetCursor(Cursors.Hand);
			}
			else
			{
				Mouse.SetCursor(Cursors.No);
			}
			e.Handled = true;
		}

		protected override void OnDrop(DragEventArgs e)
		{
			try
			{
				base.OnDrop(e);
				if (e.Data.GetDataPresent("Object"))
				{
					// The dragged tile arrives here, while this is the tile it was dropped on.
					var sender = (CtlIconaStarlight)e.Data.GetData("Object");
					e.Effects = DragDropEffects.Move;

					IconeStarlightArgs a = new IconeStarlightArgs();
					a.Sender = sender;
					Riordinamento(this, a);
				}
				e.Handled = true;
			}
			catch (Exception) { e.Handled = true; }
		}
	}
}
