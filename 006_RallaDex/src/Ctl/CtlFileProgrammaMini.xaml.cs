/*
 * Shows one file-browser entry as a card with an icon and a name, and reports user actions to its
 * container through events. A press toggles selection, raises CtlSelezione and then arms a drag
 * flag; moving with the left button held drags the card's path as text; a double-click raises
 * CtlAzione. Cards for folders and the back entry accept drops of such paths, store the dropped
 * path in PathToMove and raise CtlSpostaFile for the container to handle.
 */
using RallaDex.Cls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Image = System.Windows.Controls.Image;


namespace RallaDex.Ctl
{
    public partial class CtlFileProgrammaMini : System.Windows.Controls.UserControl
    {
        public event EventHandler? CtlAzione;
        public event EventHandler? CtlSelezione;
        public event EventHandler? CtlSpostaFile;
        /// <summary>
        /// Toggled by each mouse press and cleared by Deseleziona; the card's colors follow it.
        /// </summary>
        public bool Selezionato = false;

        private int _tipo;
        private string? _nome;
        private string? _percorso;
        /// <summary>
        /// Set only by a drop, just before CtlSpostaFile, and keeps the last dropped path
        /// afterwards.
        /// </summary>
        private string? _pathToMove;
        public int Tipo { get { return _tipo; } }
        public string? Percorso { get { return _percorso; } }
        public string? PathToMove { get { return _pathToMove; } }
        public string? Nome { get { return _nome; } }

        public CtlFileProgrammaMini(string Nome, int Tipo, string Percorso)
        {
            InitializeComponent();
            _nome = Nome;

            // Only the last extension is cut: "Main.v2.ifp" shows as "Main.v2"; the full name
            // stays in Nome.
            if (Nome.Contains('.'))
            {
                LbNome.Content = Nome.Substring(0, Nome.LastIndexOf('.'));
            }
            else
            {
                LbNome.Content = Nome;
            }
            _tipo = Tipo;
            _percorso = Percorso;

            // Any Tipo outside 0 to 3 and -1, and a program with an unlisted extension, gets no
            // icon from this constructor.
            if (Tipo == 0)
            {// Folder
                ImgIcon.Source = ClsApplication.ConvertImage(Properties.Resources.icons8_folder_120px_1);
            }
            else if (Tipo == 1)
            {// Programma
                // Extensions are matched case-insensitively by upper-casing the path, so "x.ifp"
                // and "X.IFP" pick the same icon.
                if (Percorso.ToUpper().EndsWith(".IFP"))
                {
                    ImgIcon.Source = ClsApplication.ConvertImage(Properties.Resources.Infinite_toon_256);
                }
                else if (Percorso.ToUpper().EndsWith(".IMX"))
                {
                    ImgIcon.Source = ClsApplication.ConvertImage(Properties.Resources.iMX_Plus_toon_256);
                }
                else if (Percorso.ToUpper().EndsWith(".GTE"))
                {
                    ImgIcon.Source = ClsApplication.ConvertImage(Properties.Resources.Gate_toon_256);
                }
                else if (Percorso.ToUpper().EndsWith(".SLT"))
                {
                    ImgIcon.Source = ClsApplication.ConvertImage(Properties.Resources.Solo_toon_256);
                }
                else if (Percorso.ToUpper().EndsWith(".WLB"))
                {
                    ImgIcon.Source = ClsApplication.ConvertImage(Properties.Resources.WlinkBridge_toon_256);
                }
            }
            else if (Tipo == 2)
            {// Audio
                ImgIcon.Source = ClsApplication.ConvertImage(Properties.Resources.icons8_volume_medio_100);
            }
            else if (Tipo == 3)
            {// Video
                ImgIcon.Source = ClsApplication.ConvertImage(Properties.Resources.icons8_video_100);
            }
            else if (Tipo == -1)
            {// Back
                ImgIcon.Source = ClsApplication.ConvertImage(Properties.Resources.icons8_move_to_folder_96);
            }
        }
        private void Card_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsDragging)
                return;

            CtlAzione?.Invoke(this, e);
        }

        /// <summary>
        /// Releasing the button without a drag disarms the flag, so the next press toggles
        /// selection again.
        /// </summary>
        private void Card_MouseUp(object sender, MouseButtonEventArgs e)
        {
            IsDragging = false;
        }

        public void Deseleziona()
        {
            Selezionato = false;
            // Restores the unselected look like the toggle in Card_MouseDown, but raises no
            // CtlSelezione.
            GridBg.Background = (System.Windows.Media.Brush)FindResource("SecondaryRegionBrush");
            GridBg.Opacity = 0.0;
            LbNome.Background = (System.Windows.Media.Brush)FindResource("MainContentBackgroundBrush");
        }

        #region IDragDrop
        private bool IsDragging;
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Moves without a prior press on this card start no drag; base.OnMouseMove is skipped
            // then too.
            if (!IsDragging)
                return;
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DataObject data = new DataObject();
                // The payload is the full path, which the receiving card's OnDrop reads back as
                // text.
                data.SetData(DataFormats.StringFormat, Percorso);
                DragDrop.DoDragDrop(this, data, DragDropEffects.Move | DragDropEffects.Copy);
                // The drag loop consumes the button release, so MouseUp never clears the flag.
                IsDragging = false;
            }
        }
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            // Only folders and the back entry are drop targets; other cards show the no-drop
            // cursor.
            if (_tipo == 0 || _tipo == -1)
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                if (_tipo == 0 || _tipo == -1)
                {
                    string path = (string)e.Data.GetData(DataFormats.StringFormat);
                    e.Effects = DragDropEffects.Move;

                    // Stored before the event fires so handlers can read PathToMove, while this
                    // card's Percorso gives the destination.
                    _pathToMove = path;

                    CtlSpostaFile?.Invoke(this, e);
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// Each press toggles selection and then arms the drag flag until MouseUp or the end of a
        /// drag.
        /// </summary>
        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsDragging)
            {
                // Spunta
                Selezionato = !Selezionato;
                if (Selezionato)
                {
                    GridBg.Background = (System.Windows.Media.Brush)FindResource("TitleBrush");
                    GridBg.Opacity = 0.7;
                    LbNome.Background = (System.Windows.Media.Brush)FindResource("TitleBrush");
                }
                else
                {
                    GridBg.Background = (System.Windows.Media.Brush)FindResource("SecondaryRegionBrush");
                    GridBg.Opacity = 0.0;
                    LbNome.Background = (System.Windows.Media.Brush)FindResource("MainContentBackgroundBrush");
                }
                CtlSelezione?.Invoke(this, e);
            }
            // Set on every press, so a following OnMouseMove with the button held starts a drag.
            IsDragging = true;
        }
    }
}
