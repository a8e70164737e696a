/*
 * Walks a WPF visual tree to attach or detach one MouseUp handler on every Control in it,
 * recursing through the VisualTreeHelper children. While HelpMode is true, releasing the right
 * button over a control with a string Tag consumes the event, turns HelpMode off and passes the
 * Tag to ShowManuale. Each help request therefore needs HelpMode set again.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;



namespace WlinkBridgeZENLELIX.Cls
{
    public static class ClsLiveHelp
    {
        public static Boolean HelpMode = false;

          /// <summary>
          /// Reaches only elements already in the visual tree, so call it after the window has
          /// loaded. Calling it twice adds the handler twice.
          /// </summary>
          public static void AddHelpEventMouseUp(DependencyObject control)
          {
              var c = control as Control;
              if (c != null)
              {
                  c.MouseUp += HelpEvent_MouseUp;
              }

              int count = VisualTreeHelper.GetChildrenCount(control);
              for (int i = 0; i < count; i++)
                  AddHelpEventMouseUp(VisualTreeHelper.GetChild(control, i));
          }




          public static void RemoveHelpEventMouseUp(DependencyObject control)
          {

                  var c = control as Control;
                  if (c != null)
                  {
                      c.MouseUp -= HelpEvent_MouseUp;
                  }

                  int count = VisualTreeHelper.GetChildrenCount(control);
                  for (int i = 0; i < count; i++)
                      RemoveHelpEventMouseUp(VisualTreeHelper.GetChild(control, i));

          }




          private static void HelpEvent_MouseUp(object sender, MouseButtonEventArgs e)
          {
            if ( HelpMode == true && e.ChangedButton == MouseButton.Right )
                {

                    string tag = (string)((Control)sender).Tag;
                    if (tag == null) return;

                    e.Handled = true;
                    HelpMode = false;

                    ClsLiveHelp.ShowManuale(tag);
                }



        }

        public static void ShowManuale(string Tag)
        {

        }
    }
}
