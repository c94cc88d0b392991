/*
 * Shared lifecycle for serial-port connections. Open builds and opens a SerialPort from
 * ComDataParameters and routes its receive event to the subclass's OnDataReceived, while
 * CloseIfAny tears it all down. Reopen rebuilds the port from the open port's own settings.
 * Subclasses read and write through the protected Port, which is null whenever no port exists, and
 * may write to the optional Logger.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;

using log4net;

namespace InputOutputHelper
{
	/// <summary>
	/// Base class for the COM port thread safe wrappers.
	/// </summary>
	public abstract class ComPortWrapper : IConnection
	{
		/// <summary>
		/// Milliseconds; the starting write timeout and, in subclasses, the default wait for a
		/// response.
		/// </summary>
		protected const int DefaultTimeoutMs = 1000;

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		protected abstract void OnDataReceived();

		public int WriteTimeoutMs { get; set; } = DefaultTimeoutMs;
		protected ILoggableIO Logger { get; private set; }

		protected SerialPort Port { get; private set; }


		public static IReadOnlyList<string> GetAvailablePorts()
		{
			return SerialPort.GetPortNames();
		}

		/// <summary>
		/// Does nothing when no port exists; an IOException from Close is logged instead of thrown,
		/// and the handler is still detached and the port disposed and set to null.
		/// </summary>
		public void CloseIfAny()
		{
			if (Port != null)
			{
				try
				{
					if (Port.IsOpen)
					{
						Port.Close();
					}
				}
				catch (System.IO.IOException ex)
				{
					Log.Error("Closing of COM port failed.", ex);
				}

				Port.DataReceived -= Port_DataReceived;
				Port.Dispose();
				Port = null;
			}
		}

		public bool IsOpen => Port != null && Port.IsOpen;

		public bool RtsEnabled => Port != null && Port.RtsEnable;

		public void ActivateRts()
		{
			if (!IsOpen)
				throw new InvalidOperationException("Port must be open.");

			Port.RtsEnable = true;
		}

		public void DeactivateRts()
		{
			if (!IsOpen)
				throw new InvalidOperationException("Port must be open.");

			Port.RtsEnable = false;
		}

		public virtual void Dispose()
		{
			CloseIfAny();
		}

		/// <summary>
		/// Any existing port is closed first, so a second Open replaces it. The Described enums are
		/// cast straight to the SerialPort enums, so their numeric values must line up. The handler
		/// is attached before opening; on failure the half-built port is released and the exception
		/// rethrown.
		/// </summary>
		protected void Open(ComDataParameters connectionParams)
		{
			CloseIfAny();

			try
			{
				Port = new SerialPort(connectionParams.PortName)
				{
					BaudRate = connectionParams.BaudRate,
					DataBits = (int)connectionParams.DataBits,
					Parity = (Parity)connectionParams.Parity,
					StopBits = (StopBits)connectionParams.StopBits,
					Handshake = (Handshake)connectionParams.Handshake,
					WriteTimeout = WriteTimeoutMs
				};

				Port.DataReceived += Port_DataReceived;
				Port.Open();
			}
			catch (Exception)
			{
				CloseIfAny();
				throw;
			}
		}

		/// <summary>
		/// Copies the current port's settings before Open closes it, and does nothing if no port
		/// exists; the write timeout comes from WriteTimeoutMs rather than from the old port.
		/// </summary>
		public void Reopen()
		{
			if (Port != null)
			{
				ComDataParameters pars = new ComDataParameters
				{
					PortName = Port.PortName,
					BaudRate = Port.BaudRate,
					DataBits = (DataBitsDescribed)Port.DataBits,
					Parity = (ParityDescribed)Port.Parity,
					StopBits = (StopBitsDescribed)Port.StopBits,
					Handshake = (HandshakeDescribed)Port.Handshake
				};

				Open(pars);
			}
		}

		/// <summary>
		/// Raised by SerialPort on a secondary thread, so OnDataReceived runs off the caller's
		/// thread.
		/// </summary>
		private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			OnDataReceived();
		}

		public void SetLogger(ILoggableIO logger = null)
		{
			Logger = logger;
		}
	}
}
