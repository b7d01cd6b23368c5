/*
 * Builds the instrument driver from two callbacks that print each outgoing message as ASCII text.
 * The query callback answers with an empty reply. The program then prints both command roots,
 * disconnects, connects again and disposes the driver, printing a line after each step.
 */
using System;
using System.Text;
using Agilent.CommandExpert.ScpiNet.AgInfiniiVision7000A_06_10_0001;

class Program
{
    static void Main()
    {
        var driver = new AgInfiniiVision7000A(
            (int timeout, byte[] buffer, long length) => Console.WriteLine("send: " + Encoding.ASCII.GetString(buffer, 0, (int)length)),
            (int timeout, byte[] buffer, long length, out byte[] reply, out int replyLength) =>
            {
                // Only the first length bytes are decoded, so unused bytes at the end of the
                // buffer are not printed.
                Console.WriteLine("query: " + Encoding.ASCII.GetString(buffer, 0, (int)length));
                // An empty reply of length 0, so every query returns no data.
                reply = new byte[0];
                replyLength = 0;
            });
        using ((IDisposable)driver)
        {
            Console.WriteLine("connected; SCPI root: " + driver.SCPI + ", Transport root: " + driver.Transport);
            driver.Disconnect();
            Console.WriteLine("disconnected");
            driver.Connect();
            Console.WriteLine("connected again");
        }
        Console.WriteLine("disposed");
    }
}
