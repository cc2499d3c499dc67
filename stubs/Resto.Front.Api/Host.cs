// The host side of the "Resto.Front.Api" stand-in: a plain in-process cash-register front that fills
// PluginContext, creates a plug-in, keeps what the plug-in registers (menu buttons, cheque processors, format
// handlers, custom data, order external data, error messages) and calls it the way a host does. It checks no
// licence. Popups and dialogs go to a ScriptedViewManager that answers from a queue.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.StandIn
{
    public class FrontHost : IOperationService, INotificationService, IIntegrationService, ILog, ITerminalSettings, ITerminalsGroup
    {
        private readonly List<(string Caption, Action<(IViewManager, IReceiptPrinter)> Callback)> pluginsMenu = new List<(string, Action<(IViewManager, IReceiptPrinter)>)>();
        private readonly List<(string Caption, Action<(IViewManager, IPastOrder, IReceiptPrinter)> Callback)> pastOrderButtons = new List<(string, Action<(IViewManager, IPastOrder, IReceiptPrinter)>)>();
        private readonly List<IChequeTaskProcessor> processors = new List<IChequeTaskProcessor>();
        private readonly List<Func<(Guid, Document), Document>> formatHandlers = new List<Func<(Guid, Document), Document>>();
        private readonly Subject<(CultureInfo, CultureInfo)> cultureChanged = new Subject<(CultureInfo, CultureInfo)>();
        private readonly Subject<IScreen> screenChanged = new Subject<IScreen>();
        private readonly Subject<(IOrder, ICashRegisterInfo, IOperationService)> beforeDoCheque = new Subject<(IOrder, ICashRegisterInfo, IOperationService)>();
        private readonly Subject<(IReceiptPrinter, IViewManager)> cafeSessionClosing = new Subject<(IReceiptPrinter, IViewManager)>();

        public FrontHost(string dataDirectory)
        {
            DataDirectory = dataDirectory;
            Directory.CreateDirectory(Path.Combine(dataDirectory, "configs"));
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
        }

        public string DataDirectory { get; }
        public List<string> LogLines { get; } = new List<string>();
        public bool EchoLog { get; set; }
        public List<string> ErrorMessages { get; } = new List<string>();
        public Dictionary<string, string> CustomData { get; } = new Dictionary<string, string>();
        public Dictionary<Guid, Order> Orders { get; } = new Dictionary<Guid, Order>();
        public List<IPaymentType> PaymentTypes { get; } = new List<IPaymentType> { new PaymentType("Cash", PaymentTypeKind.Cash), new PaymentType("Visa", PaymentTypeKind.Card) };
        public User CurrentUser { get; set; } = new User("Admin", "B_ADM");
        public ScriptedViewManager ViewManager { get; } = new ScriptedViewManager();
        public IReadOnlyList<string> PluginsMenu => pluginsMenu.Select(b => b.Caption).ToList();
        public IReadOnlyList<string> PastOrderButtons => pastOrderButtons.Select(b => b.Caption).ToList();
        public int ChequeProcessorCount => processors.Count;
        public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;
        public CultureInfo UICulture { get; set; } = CultureInfo.InvariantCulture;
        Guid ITerminalsGroup.Id => Guid.Empty;
        public string Name { get; set; } = "Main hall";

        /// <summary>
        /// Loads a plug-in assembly and creates its IFrontPlugin class, as the host does. Types that cannot load
        /// here (WPF windows under Mono) are skipped while looking for it.
        /// </summary>
        public IFrontPlugin Load(string assemblyFile)
        {
            Type[] types;
            try { types = System.Reflection.Assembly.LoadFrom(assemblyFile).GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            return Load(types.First(t => typeof(IFrontPlugin).IsAssignableFrom(t) && !t.IsAbstract));
        }

        public IFrontPlugin Load(Type pluginType) => (IFrontPlugin)Activator.CreateInstance(pluginType);

        public Order AddOrder(int number)
        {
            var order = new Order(Guid.NewGuid(), number);
            Orders[order.Id] = order;
            return order;
        }

        /// <summary>A cheque as the host prints it: notification, each processor's before hook, the print, the after hook.</summary>
        public List<BeforeDoChequeActionResult> DoCheque(ChequeTask task, ICashRegisterInfo device)
        {
            if (Orders.TryGetValue(task.OrderId, out var order)) beforeDoCheque.OnNext((order, device, this));
            var results = processors.Select(p => p.BeforeDoChequeAction(task, device, new CashRegisterChequeExtensions(), ViewManager)).ToList();
            foreach (var p in processors) p.AfterDoChequeAction(task, new PostResult(), device, this, ViewManager);
            return results;
        }

        public void OpenSession(ICashRegisterInfo device)
        {
            foreach (var p in processors) p.BeforeOpenSession(device, CurrentUser, ViewManager);
            foreach (var p in processors) p.AfterOpenSession(device, new PostResult(), ViewManager);
        }

        public void ZReport(ICashRegisterInfo device)
        {
            foreach (var p in processors) p.BeforeZReport(device, 0, CurrentUser, ViewManager);
            foreach (var p in processors) p.AfterZReport(device, new PostResult(), CurrentUser, ViewManager);
        }

        public void CloseCafeSession() => cafeSessionClosing.OnNext((null, ViewManager));
        public void ChangeScreen(string name) => screenChanged.OnNext(new Screen(name));
        public void ChangeCulture(CultureInfo culture, CultureInfo uiCulture) => cultureChanged.OnNext((culture, uiCulture));
        public void ClickPluginsMenu(string caption) => pluginsMenu.First(b => b.Caption == caption).Callback((ViewManager, null));
        public void ClickPastOrderButton(string caption, Guid orderId) => pastOrderButtons.First(b => b.Caption == caption).Callback((ViewManager, new PastOrder(orderId), null));

        /// <summary>Formats a document of an order (e.g. a receipt copy) through every registered handler.</summary>
        public Document FormatDocument(Guid orderId, Document document)
        {
            foreach (var handler in formatHandlers.ToList()) document = handler((orderId, document)) ?? document;
            return document;
        }

        IDisposable Register<T>(List<T> list, T item)
        {
            list.Add(item);
            return Disposable.Create(() => list.Remove(item));
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback) => Register(pluginsMenu, (caption, (Action<(IViewManager, IReceiptPrinter)>)(t => callback(t))));
        public IDisposable AddButtonToPastOrderScreen(string caption, Action<(IViewManager vm, IPastOrder order, IReceiptPrinter printer)> callback) => Register(pastOrderButtons, (caption, (Action<(IViewManager, IPastOrder, IReceiptPrinter)>)(t => callback(t))));
        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor) => Register(processors, processor);
        public IDisposable RegisterAfterFormatDocumentHandler(Func<(Guid orderId, Document document), Document> handler) => Register(formatHandlers, t => handler(t));
        public void AddErrorMessage(string message, string title) => ErrorMessages.Add($"{title}: {message}");
        public void AddErrorMessage(string message, string title, TimeSpan timeout) => AddErrorMessage(message, title);
        public IUser GetCurrentUser() => CurrentUser;
        public IRole GetStrictAccordanceToScheduleUserRole(IUser user) => null;
        public bool CheckPermission(IUser user, string permissionCode, IRole role) => (user as User)?.Permissions.Contains(permissionCode) == true;
        public ITerminalSettings GetHostTerminalSettings() => this;
        public ITerminalsGroup GetHostTerminalsGroup() => this;
        public IReadOnlyList<IPaymentType> GetPaymentTypes() => PaymentTypes;
        public IOrder TryGetOrderById(Guid orderId) => Orders.TryGetValue(orderId, out var order) ? order : null;
        public IEditSession CreateEditSession() => new EditSession();
        public ISubmittedEntities SubmitChanges(IEditSession session, ICredentials credentials)
        {
            foreach (var (key, item, order) in ((EditSession)session).Changes) ((Order)order).Data[key] = item;
            return null;
        }
        public ICredentials GetDefaultCredentials() => null;
        public string TryGetCustomData(string key) => CustomData.TryGetValue(key, out var value) ? value : null;
        public void AddOrUpdateCustomData(string key, string value) => CustomData[key] = value;

        public IObservable<(CultureInfo culture, CultureInfo uiCulture)> CurrentCultureChanged => cultureChanged;
        public IObservable<IScreen> ScreenChanged => screenChanged;
        public IObservable<(IOrder order, ICashRegisterInfo device, IOperationService os)> BeforeDoCheque => beforeDoCheque;
        public IObservable<(IReceiptPrinter printer, IViewManager vm)> CafeSessionClosing => cafeSessionClosing;

        public string GetDataStorageDirectoryPath() => DataDirectory;
        public string GetConfigsDirectoryPath() => Path.Combine(DataDirectory, "configs");
        public string GetApplicationVersion() => "8.9.0.0";

        void Write(string level, string message) { lock (LogLines) LogLines.Add($"{level} {message}"); if (EchoLog) Console.WriteLine($"{level} {message}"); }
        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", $"{message}: {exception}");

        class EditSession : IEditSession
        {
            public List<(string, ExternalDataItem, IOrder)> Changes { get; } = new List<(string, ExternalDataItem, IOrder)>();
            public void AddOrderExternalData(string key, ExternalDataItem item, IOrder order) => Changes.Add((key, item, order));
        }

        class Screen : IScreen { public Screen(string name) { Name = name; } public string Name { get; } }
        class PastOrder : IPastOrder { public PastOrder(Guid id) { OrderId = id; } public Guid OrderId { get; } }
    }

    public class Order : IOrder
    {
        public Order(Guid id, int number) { Id = id; Number = number; }
        public Guid Id { get; }
        public int Number { get; }
        public Dictionary<string, ExternalDataItem> Data { get; } = new Dictionary<string, ExternalDataItem>();
        public IReadOnlyDictionary<string, ExternalDataItem> ExternalData => Data;
    }

    public class CashRegister : ICashRegisterInfo
    {
        public CashRegister(int number) { Number = number; Id = new Guid(number, 0, 0, new byte[8]); }
        public Guid Id { get; }
        public int Number { get; }
    }

    public class User : IUser
    {
        public User(string name, params string[] permissions) { Name = name; Permissions = permissions.ToList(); }
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public List<string> Permissions { get; }
    }

    public class PaymentType : IPaymentType
    {
        public PaymentType(string name, PaymentTypeKind kind) { Name = name; Kind = kind; }
        public string Name { get; }
        public PaymentTypeKind Kind { get; }
    }

    /// <summary>Answers the plug-in's popups from queues a caller fills; every popup shown is kept.</summary>
    public class ScriptedViewManager : IViewManager
    {
        public Queue<string> ChooserAnswers { get; } = new Queue<string>();
        public Queue<string> InputAnswers { get; } = new Queue<string>();
        public List<string> Popups { get; } = new List<string>();
        public List<string> ChooserItems { get; } = new List<string>();

        public T ShowChooserPopup<T>(string title, IList<T> items, Func<T, string> textSelector) where T : class
        {
            ChooserItems.Clear();
            ChooserItems.AddRange(items.Select(textSelector));
            if (ChooserAnswers.Count == 0) return null;
            string answer = ChooserAnswers.Dequeue();
            return items.FirstOrDefault(i => textSelector(i) == answer);
        }

        public void ShowOkPopup(string title, string message) => Popups.Add($"OK {title}: {message}");
        public void ShowErrorPopup(string message) => Popups.Add($"ERROR {message}");
        public void ShowErrorPopup(string title, string message) => Popups.Add($"ERROR {title}: {message}");
        public IInputDialogResult ShowExtendedInputDialog(string title, string hint, ExtendedInputDialogSettings settings, object initialValue)
            => InputAnswers.Count == 0 ? null : new StringInputDialogResult(InputAnswers.Dequeue());
    }
}
