/*
 * Holds one push channel. Each send is handed to the connector, and if there is no connector or it
 * refuses, the response is queued for the client to pull later through Pending. The queue is
 * capped at maxPending by dropping the oldest entries. Disconnect sends a final response with
 * KeepAlive off, marks the socket and raises Disconnected. Completed is raised once the queue is
 * empty after that, either at once or when Pending drains it.
 */
using RALROZA.Common;
using RALROZA.Controllers.Requests;
using RALROZA.Interfaces;
using RALROZA.Utility.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace RALROZA.Controllers.Routing
{
public class Socket : ISocket
{
    public ISocketConnector Connector { get; private set; }

    /// <summary>
    /// Holds responses that could not be delivered directly, oldest first.
    /// </summary>
    private Queue<ISocketResponse> pendingResponses; 

    public int maxPending { get; set; }

    public string SocketId { get; set; }

    public string Name { get; set; }

    public bool IsDisconnected { get; set; }

    public DateTime LastActivity { get; set; }

    public static int MS_UNTIL_DISCONNECT = 30000;

    public event EventHandler Disconnected;

    public event EventHandler Completed;

    public Socket(String id, String name, ISocketConnector connector, int maxPending = 100)
    {
        this.Connector = connector;
        this.SocketId = id;
        this.Name = name;
        this.IsDisconnected = false;
        this.maxPending = maxPending;
        this.pendingResponses = new Queue<ISocketResponse>();
        this.LastActivity = DateTime.UtcNow;
    }

    public Socket()
    {
        this.pendingResponses = new Queue<ISocketResponse>();
    }

    private SocketResponse CreateResponse()
    {
        // Every response carries the socket id as its sequence and the name as its URL, and is
        // stamped with GetTimestamp and status OK.
        return new SocketResponse(SocketId.ToString(), Name)
        {
            Timestamp = Router.GetTimestamp(),
            Status = Status.OK
        };
    }

    public void Send(object data, Status status = Status.OK)
    {
        this.InternalSend(data, status);
    }

    private void InternalSend(object data, Status status)
    {
        SocketResponse response = CreateResponse();
        response.Status = status;
        response.KeepAlive = true;
        response.Data = data;
        if (Connector == null || !Connector.Send(response))
        {
            this.AddPending(response);
        }
    }

    public void ClearPending()
    {
        lock (pendingResponses)
        {
            pendingResponses.Clear();
        }
    }

    public void SendError(String message, Status status)
    {
        SocketResponse response = CreateResponse();
        // The error has an empty parameter name and repeats the status given here.
        response.Error = new Error("", message, status);
        response.Status = status;
        response.KeepAlive = true;

        if (Connector == null || !Connector.Send(response))
        {
            this.AddPending(response);
        }
    }

    public void Disconnect()
    {
        SocketResponse response = CreateResponse();
        // Status stays OK and Data stays null; only KeepAlive differs from a normal send.
        response.KeepAlive = false;

        if (Connector == null || !Connector.Send(response))
        {
            this.AddPending(response);
        }

        this.IsDisconnected = true;

        FireDisconnected();
        bool isEmpty;
        lock (pendingResponses)
        {
            isEmpty = this.pendingResponses.Count == 0;
        }
        if (isEmpty)
        {
            FireCompleted();
        }
    }

    /// <summary>
    /// Trims from the front after adding. With maxPending 100, the 101st queued response evicts the
    /// first one, and a maxPending of zero empties the queue at once.
    /// </summary>
    private void AddPending(ISocketResponse response)
    {
        lock (pendingResponses)
        {
            pendingResponses.Enqueue(response);

            while (pendingResponses.Count > this.maxPending)
            {
                ISocketResponse temp;
                pendingResponses.TryDequeue(out temp);
            }
        }
    }

    /// <summary>
    /// Each poll counts as activity even when nothing is waiting. After Disconnect, every poll that
    /// finds or leaves the queue empty raises Completed, so handlers may see it more than once.
    /// </summary>
    public ISocketResponse Pending()
    {
        this.LastActivity = DateTime.UtcNow;

        bool wasEmpty;
        lock (pendingResponses)
        {
            wasEmpty = pendingResponses.Count == 0;
        }

        if (wasEmpty)
        {
            if (IsDisconnected)
            {
                FireCompleted();
            }

            return null;
        }

        ISocketResponse pending;
        bool drained;
        lock (pendingResponses)
        {
            pendingResponses.TryDequeue(out pending);
            drained = pendingResponses.Count == 0;
        }

        if (IsDisconnected && drained)
        {
            FireCompleted();
        }

        return pending;
    }

    public IProgress<Object> GetProgress()
    {
        return new Utilities.SocketProgress<Object>(this);
    }

    private void FireDisconnected()
    {
        EventHandler handler = Disconnected;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    private void FireCompleted()
    {
        EventHandler handler = Completed;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }
}
}
