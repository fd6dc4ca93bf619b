// The shim is referenced under an alias: it compiles its own copy of SolvaVex.Infrastructure's StreamExtensions.
extern alias shim;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MemoryMessagePipe;
using Newtonsoft.Json.Linq;
using shim::SolvaVex.Debugger.Shim.SerializeIntoJson;
using Xunit;

namespace SolvaVex.Tests.Shim
{
    public class SerializerTests
    {
        public enum Status { Open, Shipped }

        public class Address
        {
            public string City { get; set; }
        }

        public class Customer
        {
            public string Name { get; set; }
            public Address Address { get; set; }
        }

        public class Line
        {
            public string Product;
            public int Quantity;
        }

        public class Order
        {
            public string Number { get; set; }
            public bool Paid { get; set; }
            public Status Status { get; set; }
            public Customer Customer { get; set; }
            public List<Line> Lines { get; set; }
            public Order Self { get; set; }

            public override string ToString() => "Order " + Number;
        }

        public class Faulty
        {
            public int Broken => throw new InvalidOperationException("broken getter");
            public int After => 5;
        }

        public class Slow
        {
            public int First => Wait(40);
            public int Second => Wait(40);

            private static int Wait(int milliseconds)
            {
                Thread.Sleep(milliseconds);
                return milliseconds;
            }
        }

        public class SlowItems
        {
            public List<Slow> Items { get; } = new List<Slow> { new Slow(), new Slow(), new Slow() };
            public int After => 5;
        }

        public class Stuck
        {
            public static readonly ManualResetEventSlim Entered = new ManualResetEventSlim();

            public int Forever
            {
                get
                {
                    Entered.Set();
                    Thread.Sleep(30000);
                    return 0;
                }
            }

            public int After => 5;
        }

        [DebuggerTypeProxy(typeof(BasketView))]
        public class Basket
        {
            private readonly string[] _items = { "Pen", "Ink" };

            public class BasketView
            {
                private readonly Basket _basket;

                public BasketView(Basket basket)
                {
                    _basket = basket;
                }

                public int Count => _basket._items.Length;
            }
        }

        private static int _operation;

        private static Order CreateOrder()
        {
            var order = new Order
            {
                Number = "A-17",
                Paid = true,
                Status = Status.Shipped,
                Customer = new Customer { Name = "Ada", Address = new Address { City = "Haifa" } },
                Lines = new List<Line> { new Line { Product = "Pen", Quantity = 3 }, new Line { Product = "Ink", Quantity = 1 } }
            };
            order.Self = order;
            return order;
        }

        // Calls the shim as the extension's SerializeObjectGraphOperation does, every signal and pipe named;
        // whileRunning gets the name of the skip pipe and runs beside the serialization.
        private static string Serialize(object target, int depth, out JObject json, int timeout = 12000, Action<string> whileRunning = null)
        {
            string id = $"{Process.GetCurrentProcess().Id}_{Interlocked.Increment(ref _operation)}";
            string cancellationSignalName = "SolvaVex.SerializationCancellation.PID" + id;
            string skipSignalName = "SolvaVex.SkipSignalListener" + id;
            string filePath = Path.Combine(Path.GetTempPath(), "SolvaVexShimTest" + id + ".json");
            using (new EventWaitHandle(false, EventResetMode.AutoReset, cancellationSignalName))
            {
                Task running = whileRunning == null ? Task.CompletedTask : Task.Run(() => whileRunning(skipSignalName));
                string result = Serializer.SerializeToJsonFile(filePath, target, depth, cancellationSignalName,
                    "SolvaVex.PropertyNameCollector" + id, skipSignalName, timeout, false, false, false, true);
                running.Wait();
                json = result == null ? JObject.Parse(File.ReadAllText(filePath)) : null;
                File.Delete(filePath);
                return result;
            }
        }

        [Fact]
        public void WritesTheObjectGraphToAJsonFile()
        {
            Assert.Null(Serialize(CreateOrder(), 4, out JObject order));

            Assert.Equal("SolvaVex.Tests.Shim.SerializerTests.Order", (string)order["$type"]);
            Assert.Equal("Order A-17", (string)order["$tostring"]);
            Assert.Equal("A-17", (string)order["Number"]);
            Assert.Equal("true", (string)order["Paid"]);
            Assert.Equal("Shipped", (string)order["Status"]);
            Assert.Equal("Ada", (string)order["Customer"]["Name"]);
            Assert.Equal("Haifa", (string)order["Customer"]["Address"]["City"]);
            Assert.Equal("System.Collections.Generic.List<SolvaVex.Tests.Shim.SerializerTests.Line>", (string)order["Lines"]["$type"]);
            Assert.Equal(new[] { "Pen:3", "Ink:1" }, order["Lines"]["$values"].Select(line => $"{line["Product"]}:{line["Quantity"]}"));
            Assert.Equal("A-17", (string)order["Self"]["Self"]["Number"]);
        }

        [Fact]
        public void AtTheDepthLimitObjectsKeepOnlyTheirTypeAndListsStayEmpty()
        {
            Assert.Null(Serialize(CreateOrder(), 2, out JObject order));

            Assert.Equal("A-17", (string)order["Number"]);
            var customer = (JObject)order["Customer"];
            Assert.Equal(new[] { "$type", "$tostring", "$HasMembers" }, customer.Properties().Select(p => p.Name));
            Assert.Empty(order["Lines"]["$values"]);
            Assert.Null(order["Self"]["Number"]);
        }

        [Fact]
        public void AnObjectWithADebuggerTypeProxyShowsThePublicMembersOfItsProxy()
        {
            Assert.Null(Serialize(new Basket(), 4, out JObject basket));

            Assert.Equal(new[] { "$type", "$tostring", "Count", "Raw View" }, basket.Properties().Select(p => p.Name));
            Assert.Equal(2, (int)basket["Count"]);
        }

        [Fact]
        public void APropertyThatThrowsIsReportedByItsExceptionType()
        {
            Assert.Null(Serialize(new Faulty(), 4, out JObject faulty));

            Assert.Equal("An exception of type 'InvalidOperationException' occurred.", (string)faulty["Broken"]);
            Assert.Equal(5, (int)faulty["After"]);
        }

        [Fact]
        public void ReachingTheTimeoutEndsTheRunWithSerializationTimedOutException()
        {
            string result = Serialize(new SlowItems(), 4, out JObject _, timeout: 50);

            Assert.Contains(nameof(SerializationTimedOutException), result);
            Assert.Contains("OZ_SERIALIZATION_REACHED_TIMEOUT", result);
        }

        [Fact]
        public void APropertyNamedInAnOzSkipMessageIsSkipped()
        {
            string result = "not run";
            JObject stuck = null;
            // The skip aborts the serializing thread's getter: a thread of its own keeps a failed skip from taking the test's.
            var serializing = new Thread(() => result = Serialize(new Stuck(), 4, out stuck, whileRunning: skipPipeName =>
            {
                Assert.True(Stuck.Entered.Wait(10000));
                byte[] message = Encoding.UTF8.GetBytes("OZ_SKIP:" + typeof(Stuck).FullName + ".Forever");
                new MemoryMappedFileMessageSender(skipPipeName).SendMessage(stream => stream.Write(message, 0, message.Length));
            }));
            serializing.Start();

            Assert.True(serializing.Join(20000), "the skipped getter still holds the serialization");
            Assert.Null(result);
            Assert.Equal("An exception of type 'PropertySkippedException' occurred.", (string)stuck["Forever"]);
            Assert.Equal(5, (int)stuck["After"]);
        }
    }
}
