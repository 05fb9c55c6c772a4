// Stand-in for the VNC viewer: the remote-control client is outside code that cannot be had here.
// It is a plain window that shows the device address and VNC port it was given.
using System.Windows;
using System.Windows.Controls;

namespace VncClient
{
    public class RemoteControl : Window
    {
        public RemoteControl(string ip, int vncPort)
        {
            Title = "Remote control";
            SizeToContent = SizeToContent.WidthAndHeight;
            Content = new TextBlock
            {
                Margin = new Thickness(20),
                Text = "VNC viewer stand-in\nDevice: " + ip + "\nVNC port: " + vncPort
            };
        }
    }
}
