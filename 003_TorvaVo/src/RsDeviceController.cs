/*
 * Relays requests from one window link, an object implementing IRsDeviceDataTransport, to static
 * events that device code subscribes to, and passes buffers and status calls back to that link.
 * SetInterface casts the caller and subscribes to its four request events and Closed. Closing the
 * current window, or calling DisposeInterface, unsubscribes the request events and clears the
 * shared static field. Relayed events carry the current link as sender, except the synchronisation
 * event, which keeps the window's sender.
 */
using FendeLia;
using System;
using System.Windows;

namespace TorvaVo
{
    public static class RsDeviceController
    {
        /// <summary>
        /// Holds the single current link; it is null before SetInterface and after
        /// DisposeInterface.
        /// </summary>
        public static IRsDeviceDataTransport RsFormInterface;

        public static event EventHandler AskForDeviceType;
        public static event EventHandler ReadDeviceProgramming;
        public static event EventHandler WriteDeviceProgramming;
        public static event EventHandler SincronizzaDevice;


        /// <summary>
        /// Throws InvalidCastException unless caller implements IRsDeviceDataTransport. A window
        /// link is disposed when the window closes; call DisposeInterface before setting another
        /// link otherwise, or the previous link keeps its handlers.
        /// </summary>
        public static void SetInterface(object caller)
        {
            RsFormInterface = (IRsDeviceDataTransport)caller;
            RsFormInterface.RequestDeviceType += RsFormInterface_RequestDeviceType;
            RsFormInterface.RequestDeviceProgramming += RsFormInterface_RequestDeviceProgramming;
            RsFormInterface.SetDeviceProgramming += RsFormInterface_SetDeviceProgramming;            
            RsFormInterface.SynchroDevice += RsFormInterface_SynchroDevice;
            RsFormInterface.Closed += RsForm_Closed;
        }

        /// <summary>
        /// Unsubscribes Closed from whichever window closed, but disposes only when that window is
        /// still the current link, so an older window closing does not clear a newer link.
        /// </summary>
        private static void RsForm_Closed(object sender, EventArgs e)
        {
            ((IRsDeviceDataTransport)sender).Closed -= RsForm_Closed;
            if (ReferenceEquals(sender, RsFormInterface)) DisposeInterface();
        }

        public static void DisposeInterface()
        {
            // Needs a current link, because RsFormInterface is dereferenced here without a null
            // check.
            RsFormInterface.RequestDeviceType -= RsFormInterface_RequestDeviceType;
            RsFormInterface.RequestDeviceProgramming -= RsFormInterface_RequestDeviceProgramming;
            RsFormInterface.SetDeviceProgramming -= RsFormInterface_SetDeviceProgramming;
            RsFormInterface.SynchroDevice -= RsFormInterface_SynchroDevice;
            RsFormInterface = null;
            GC.Collect();
        }

        private static void RsFormInterface_RequestDeviceType(object sender, EventArgs e)
        {
            // Throws InvalidCastException unless the args are RsInterfaceArgs, so other args never
            // reach AskForDeviceType subscribers.
            RsInterfaceArgs interfaceArgs = (RsInterfaceArgs)(object)e;
            AskForDeviceType?.Invoke(RsFormInterface, e);
        }

        private static void RsFormInterface_RequestDeviceProgramming(object sender, EventArgs e)
        {
            RsInterfaceArgs interfaceArgs = (RsInterfaceArgs)(object)e;
            ReadDeviceProgramming?.Invoke(RsFormInterface, e);
        }

        private static void RsFormInterface_SetDeviceProgramming(object sender, EventArgs e)
        {
            RsInterfaceArgs interfaceArgs = (RsInterfaceArgs)(object)e;
            WriteDeviceProgramming?.Invoke(RsFormInterface, e);
        }

        /// <summary>
        /// Passes on the window's ClsInfoCanale entry as sender, as the radio windows'
        /// SincronizzaDispositivo does.
        /// </summary>
        private static void RsFormInterface_SynchroDevice(object sender, EventArgs e)
        {
            SincronizzaDevice?.Invoke(sender, e);
        }

        public static void SetProgrammingBufferToDevice(byte[] buf)
        {
            // Does nothing while no link is set; buf is passed by reference.
            RsFormInterface?.SetBuffer(ref buf);
        }

        public static byte[] GetProgrammingBufferFromDevice()
        {
            // Unlike the other calls, this has no null check, so it throws NullReferenceException
            // when no link is set.
            return RsFormInterface.GetBuffer();
        }

        public static void SetDeviceInfo(byte[] buf)
        {
            RsFormInterface?.SetDeviceInfo(ref buf);
        }

        public static void CompleteOperation()
        {
            RsFormInterface?.CompleteOperation();
        }

        public static void HandleError()
        {
            RsFormInterface?.HandleError();
        }
    }    
}
