// Example program that plays the POS front's part (the host is not rebuilt here): it loads the
// plug-in into the in-memory host and drives the host with commands typed on standard input.
using System;
using System.Linq;
using System.Threading;
using FrontHost;
using Plugin.AutoClosing;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Reads one command per line until standard input ends or a line is just quit. A line that
        /// fails to parse prints a message, and the loop goes on to the next line.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: Example.exe <folder for the plug-in's data and configs>");
                return;
            }
            // The same folder serves as both the data storage path and the configs path, so the
            // plug-in's data files and its config end up side by side.
            var front = new InMemoryFront(args[0], args[0]);
            // LoadPlugin fills the hand-over before it creates the plug-in. Leaving the using
            // block disposes the plug-in, which releases its subscriptions and stops Main.
            using (front.LoadPlugin<AutoClosingPlugin>())
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    // Only parse and argument errors are caught. An exception of any other type,
                    // whether from the front or the plug-in, ends the program.
                    try
                    {
                        // Runs of spaces are dropped, so an empty line gives no words and ends in
                        // the unknown command error.
                        Run(front, line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                    catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IndexOutOfRangeException || ex is OverflowException)
                    {
                        Console.WriteLine($"Cannot read '{line}': {ex.Message}");
                    }
                }
            }
        }

        private static void Run(InMemoryFront front, string[] words)
        {
            switch (words.FirstOrDefault())
            {
                case "order":
                    // order <number> <courier|pickup> <sum> <paid> <delivery status> [<item status> ...]
                    var number = int.Parse(words[1]);
                    // The id follows from the number, so marks in data.json match the order after a restart.
                    var id = new Guid(number, 0, 0, new byte[8]);
                    // The order is looked up first to keep one object per number. ChangeOrder
                    // tests membership by reference, so a new object with the same id would be
                    // added a second time. For example, number 7 gives the id
                    // 00000007-0000-0000-0000-000000000000.
                    var order = front.GetDeliveryOrders(false).OfType<DeliveryOrder>().FirstOrDefault(item => item.Id == id)
                        ?? new DeliveryOrder { Id = id, Number = number };
                    // Any other word throws FormatException. A line with too few words throws
                    // IndexOutOfRangeException, which Main also catches.
                    order.OrderServiceType = words[2] == "courier" ? OrderServiceTypes.COURIER_DELIVERY
                        : words[2] == "pickup" ? OrderServiceTypes.SELF_DELIVERY
                        : throw new FormatException("the type is courier or pickup");
                    // Both sums are parsed with the current culture. The front's PayOrder refuses
                    // to close an order while the paid sum is below the result sum.
                    order.ResultSum = decimal.Parse(words[3]);
                    order.ProcessedPaymentsSum = decimal.Parse(words[4]);
                    order.DeliveryStatus = Parse<DeliveryStatus>(words[5]);
                    // Words after the delivery status become the items, one per word. If there are
                    // none, the order has no items.
                    order.Items = words.Skip(6).Select(word => new OrderItem { Status = Parse<OrderItemStatus>(word) }).ToArray();
                    // Subscribers to DeliveryOrderChanged are called before ChangeOrder returns.
                    front.ChangeOrder(order);
                    Console.WriteLine($"Order {number} changed.");
                    break;
                case "open":
                    front.OpenCafeSession();
                    Console.WriteLine("Cafe session opened.");
                    break;
                case "close":
                    front.CloseCafeSession();
                    Console.WriteLine("Cafe session closed.");
                    break;
                case "wait":
                    // Blocks the console so the plug-in's timed work can run. The argument is in
                    // seconds and may be a fraction, as in wait 1.5.
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1])));
                    Console.WriteLine("Waited.");
                    break;
                case "orders":
                    // The front holds only DeliveryOrder objects, so the cast in the loop holds.
                    // CloseTime shows as a dash while unset.
                    foreach (DeliveryOrder item in front.GetDeliveryOrders(false))
                    {
                        Console.WriteLine($"{item.Number} {item.OrderServiceType} {item.Status} {item.DeliveryStatus} sum {item.ResultSum} paid {item.ProcessedPaymentsSum} closed {item.CloseTime?.ToString() ?? "-"}");
                    }
                    break;
                default:
                    throw new FormatException("unknown command");
            }
        }

        /// <summary>
        /// TryParse also accepts a number, so IsDefined is there to turn away a number that no
        /// member has. Names must match in case.
        /// </summary>
        private static T Parse<T>(string word) where T : struct =>
            Enum.TryParse(word, out T value) && Enum.IsDefined(typeof(T), value) ? value : throw new FormatException($"no {typeof(T).Name} {word}");
    }
}
