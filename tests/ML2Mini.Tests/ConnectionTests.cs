/*
 * Tests the main form's connection path and its queue of exchange storages by setting and calling
 * its private members through Private and waiting on the UI with Support.Pump.
 * ConnectBehindTheLicence builds a connected form step by step. Queue loads a list of storages
 * with the index at 0 and no step in flight, which is the state RunExchange and BeginExchange
 * read. One test runs a queue to its end and then disconnects. The others call RunExchange,
 * BeginExchange and OnWriteClick directly on forms with no open device, or swap the handler of a
 * connected form for one that rejects the unit.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using CarAPILib;
using EcuProtocol2;
using EcuProtocol3;
using Xunit;
using ECUType = ML2Mini.ECUHelper.ECUType;
using MainForm = ML2Mini.ML2Mini;
using Storage = CarExchangeStorageLib.IExchangeStorage;

namespace ML2Mini.Tests
{
    /// <summary>
    /// Connecting and running the queued storages. TryConnectDevice's licence check refuses here,
    /// so the tests start behind it: they run the steps it takes after the check.
    /// </summary>
    public class ConnectionTests
    {
        /// <summary>
        /// Reads the form's carApi member again on each call, so the checks after Disconnect see
        /// whatever the form holds at that moment.
        /// </summary>
        static CarAPIUtilities.CarAPIUtilities Api(MainForm form)
        {
            return Private.Get<CarAPIUtilities.CarAPIUtilities>(form, "carApi");
        }

        /// <summary>
        /// Runs the connect steps in this order: build the handler for the type and store it, open
        /// a DE_DISCO device on COM1, and let the handler configure the API. It then stores the
        /// connection control and its protocol's sequence executor before calling PrepareSequences
        /// and ConfigureConnection, and connects last.
        /// </summary>
        static MainForm ConnectBehindTheLicence(ECUType type)
        {
            MainForm form = new MainForm();
            form.Show();
            ECUHelper helper = (ECUHelper)Private.Call(form, "CreateEcuHandler", type);
            Private.Set(form, "ecuHelper", helper);
            CarAPIUtilities.CarAPIUtilities api = Api(form);
            Assert.True(api.OpenDevice(DeviceType.DE_DISCO, "LAUNCH", "COM1"));
            Assert.True(helper.configureAPI(api));
            IConnectionControl control = api.protocolManager.GetProtocol().GetConnectionControl();
            Private.Set(form, "connectionControl", control);
            Private.Set(form, "sequenceExecutor", (CoSequenceExecutor)control.GetProtocol().GetSequenceExecutor());
            Private.Call(form, "PrepareSequences");
            Private.Call(form, "ConfigureConnection");
            Assert.True(control.Connect());
            // Connect returning true is not enough on its own. The method returns only once the
            // connect button shows the caption that the disconnect test later sees replaced, so
            // the form has handled the connection before any assert runs.
            Support.Pump(() => Private.Get<Button>(form, "ConnectButton").Text == "Отключиться");
            return form;
        }

        /// <summary>
        /// Stores the list last, after setting index 0 and clearing the in-flight flag. Null and
        /// empty lists are passed on unchanged, because the early-return test relies on them.
        /// </summary>
        static void Queue(MainForm form, List<Storage> storages)
        {
            Private.Set(form, "currentIndex", 0);
            Private.Set(form, "stepInFlight", false);
            Private.Set(form, "exchangeStorages", storages);
        }

        [Fact]
        public void ConnectsRunsTheQueuedStoragesAndDisconnects()
        {
            using (MainForm form = ConnectBehindTheLicence(ECUType.M74_orCAN))
            {
                Assert.Equal("Работа с блоком управления", Private.Get<Label>(form, "statusLabel").Text);
                // While connected the type list is locked; Disconnect enables it again.
                Assert.False(Private.Get<ComboBox>(form, "EcuTypeComboBox").Enabled);

                // The handler's two storages, then an empty one at which the run waits instead of
                // ending with its message.
                List<Storage> storages = new List<Storage>();
                Assert.True(Private.Get<ECUHelper>(form, "ecuHelper").GenerateReadSequence(ref storages, "dump"));
                storages.Add(new CarExchangeStorageLib.CoExchangeStorageClass());
                Queue(form, storages);
                // Waits for currentIndex to reach 2, the empty third storage. The step label then
                // reads 2/3, and the exchange still holds storages[1], the last storage that was
                // sent.
                Support.Pump(() => Private.Get<int>(form, "currentIndex") == 2);
                Assert.Equal("2/3", Private.Get<Label>(form, "stepLabel").Text);
                Assert.Same(storages[1], Private.Get<IConnectionControl>(form, "connectionControl").Exchange.exchangeStorage);

                // Disconnect returns true and undoes the connect: it resets the caption and status
                // text, enables the type list, closes the device and sets the handler back to
                // null.
                Assert.True((bool)Private.Call(form, "Disconnect"));
                Assert.Equal("Подключиться", Private.Get<Button>(form, "ConnectButton").Text);
                Assert.True(Private.Get<ComboBox>(form, "EcuTypeComboBox").Enabled);
                Assert.Equal("Связь отсутствует", Private.Get<Label>(form, "statusLabel").Text);
                Assert.False(Api(form).IsConnected);
                Assert.False(Api(form).DeviceOpened());
                Assert.Null(Private.Get<ECUHelper>(form, "ecuHelper"));
            }
        }

        [Fact]
        public void RunExchangeSendsByTheFirstItemAndReturnsEarlyOtherwise()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                Timer timer = Private.Get<Timer>(form, "RefreshTimer");
                // Three queues on which RunExchange returns early: null, empty, and one storage
                // with no items. In each case the refresh timer stays off.
                foreach (List<Storage> nothing in new[] { null, new List<Storage>(), new List<Storage> { new CarExchangeStorageLib.CoExchangeStorageClass() } })
                {
                    Queue(form, nothing);
                    Private.Call(form, "RunExchange");
                    Assert.False(timer.Enabled);
                }

                CarAPIUtilities.CarAPIUtilities api = Api(form);
                List<Storage> kwp = new List<Storage>();
                // A zero-filled 1 MiB image gives the VAZ writer's single storage of KWP2000
                // exchanges. The second queue is the single storage of scripted exchanges from a
                // connected registry handler.
                Assert.True(new Me17WriteProtocol(ECUType.ME17_9_7_VAZ).GenerateWriteSequence(ref kwp, new byte[0x100000], null));
                List<Storage> scripts = new List<Storage>();
                Assert.True(Support.Connected(new EcuProtocolHandler(ECUType.ME17_9_71)).GenerateReadSequence(ref scripts, "dump"));
                // The protocol is loaded without opening a device, and its connection control is
                // handed to the form.
                Assert.True(api.protocolManager.LoadProtocol("protocol"));
                IConnectionControl control = api.protocolManager.GetProtocol().GetConnectionControl();
                Private.Set(form, "connectionControl", control);
                foreach (List<Storage> storages in new[] { kwp, scripts })
                {
                    Queue(form, storages);
                    Private.Call(form, "RunExchange");
                    // A send puts item 0 into the exchange, marks a step as in flight and shows
                    // 1/1, meaning the sent step out of the queue's length.
                    Assert.Same(storages[0], control.Exchange.exchangeStorage);
                    Assert.True(Private.Get<bool>(form, "stepInFlight"));
                    Assert.Equal("1/1", Private.Get<Label>(form, "stepLabel").Text);

                    // A step in flight holds back the next send.
                    Queue(form, new List<Storage>(storages));
                    Private.Set(form, "stepInFlight", true);
                    Private.Call(form, "RunExchange");
                    Assert.Same(storages[0], control.Exchange.exchangeStorage);
                }
                timer.Enabled = false;
            }
        }

        [Fact]
        public void CompletedStepAdvancesToTheNextStorage()
        {
            using (MainForm form = new MainForm())
            {
                // With a step in flight on a queue of two, BeginExchange(true) moves currentIndex
                // from 0 to 1 and clears the flag; the form does not need to be shown for this.
                Queue(form, new List<Storage> { new CarExchangeStorageLib.CoExchangeStorageClass(), new CarExchangeStorageLib.CoExchangeStorageClass() });
                Private.Set(form, "stepInFlight", true);
                Private.Call(form, "BeginExchange", true);
                Assert.Equal(1, Private.Get<int>(form, "currentIndex"));
                Assert.False(Private.Get<bool>(form, "stepInFlight"));
            }
        }

        [Fact]
        public void WriteOfAnImageTheHandlerCannotBuildQueuesNothing()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                // The VAZ writer throws for an image shorter than its layout.
                Private.Set(form, "ecuHelper", new Me17WriteProtocol(ECUType.ME17_9_7_VAZ));
                // The file holds the first block only, so building the second one throws.
                Support.AnswerFileDialog(Private.Get<OpenFileDialog>(form, "openFileDialog"), Support.FileOfLength(0x8000));
                // The handler is called with a null sender. The writer's exception does not escape
                // it, and exchangeStorages stays null.
                Private.Call(form, "OnWriteClick", null, System.EventArgs.Empty);
                Assert.Null(Private.Get<List<Storage>>(form, "exchangeStorages"));
            }
        }

        [Fact]
        public void HandlerThatRejectsTheUnitDisconnects()
        {
            using (MainForm form = ConnectBehindTheLicence(ECUType.M7_9_8))
            {
                // A registry handler whose API was never configured rejects the unit, with no text.
                Private.Set(form, "ecuHelper", new EcuProtocolHandler(ECUType.ME17_9_71));
                // The form disconnects by itself. The wait ends when the button shows the connect
                // caption again, and by then the device link and the connection control are both
                // gone.
                Support.Pump(() => Private.Get<Button>(form, "ConnectButton").Text == "Подключиться");
                Assert.False(Api(form).IsConnected);
                Assert.Null(Private.Get<IConnectionControl>(form, "connectionControl"));
            }
        }
    }
}
