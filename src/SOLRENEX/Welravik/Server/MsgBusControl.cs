/*
 * Lists the transport names of clients connected to a message server, adding one on connect and
 * removing one on disconnect. Server events may arrive off the UI thread, so list changes are
 * routed through TryInvoke.
 */
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using System.Collections.Generic;
using System.Windows.Forms;
using Message = SOLRENEX.ServiceModel.MsgBus.Message;

namespace SOLRENEX.Welravik.Server
{
  public partial class MsgBusControl : UserControl
  {
    public MsgBusControl()
    {
      InitializeComponent();
    }

    public void Attach(MessageServer server)
    {
      server.OnConnect += delegate(ChannelServer<Message, MessageProcessor> sender, SOLRENEX.ServiceModel.IChannel<Message> channel)
      {
        TryInvoke(new MethodInvoker(()=>
          {
            listBoxConnections.Items.Add(channel.Transport.Name);
          }));
      };

      server.OnDisconnect += delegate(ChannelServer<Message, MessageProcessor> Sender, SOLRENEX.ServiceModel.IChannel<Message> channel)
      {
        TryInvoke(new MethodInvoker(() =>
        {
          // Removes the first matching entry, so two connections with the same name leave one
          // entry after one disconnects.
          listBoxConnections.Items.Remove(channel.Transport.Name);
        }));
      };
    }

    /// <summary>
    /// Runs the delegate at once on the UI thread. Otherwise Invoke blocks the event thread until
    /// the UI has run it.
    /// </summary>
    private void TryInvoke(MethodInvoker mi)
    {
      if (this.InvokeRequired)
        this.Invoke(mi);
      else
        mi.Invoke();
    }
  }
}
