// Plain stand-in of the cash-register host API "Resto.Front.Api" (not served): only the types and members the
// ZATCA plug-in (027) uses. The host side that fills them and calls the plug-in is in Host.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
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

namespace Resto.Front.Api
{
    /// <summary>What the host hands every plug-in; the stand-in host sets it before it creates the plug-in.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; internal set; }
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static IIntegrationService Integration { get; internal set; }
    }

    public interface IFrontPlugin : IDisposable { }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
        string GetConfigsDirectoryPath();
        string GetApplicationVersion();
    }

    public interface IOperationService
    {
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
        IDisposable AddButtonToPastOrderScreen(string caption, Action<(IViewManager vm, IPastOrder order, IReceiptPrinter printer)> callback);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);
        IDisposable RegisterAfterFormatDocumentHandler(Func<(Guid orderId, Document document), Document> handler);
        void AddErrorMessage(string message, string title);
        void AddErrorMessage(string message, string title, TimeSpan timeout);
        IUser GetCurrentUser();
        IRole GetStrictAccordanceToScheduleUserRole(IUser user);
        bool CheckPermission(IUser user, string permissionCode, IRole role);
        ITerminalSettings GetHostTerminalSettings();
        ITerminalsGroup GetHostTerminalsGroup();
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        IOrder TryGetOrderById(Guid orderId);
        IEditSession CreateEditSession();
        ISubmittedEntities SubmitChanges(IEditSession session, ICredentials credentials);
        ICredentials GetDefaultCredentials();
        string TryGetCustomData(string key);
        void AddOrUpdateCustomData(string key, string value);
    }

    public interface INotificationService
    {
        IObservable<(CultureInfo culture, CultureInfo uiCulture)> CurrentCultureChanged { get; }
        IObservable<IScreen> ScreenChanged { get; }
        IObservable<(IOrder order, ICashRegisterInfo device, IOperationService os)> BeforeDoCheque { get; }
        IObservable<(IReceiptPrinter printer, IViewManager vm)> CafeSessionClosing { get; }
    }

    public interface ITerminalSettings
    {
        CultureInfo Culture { get; }
        CultureInfo UICulture { get; }
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>The licence module the host checks before it loads the plug-in (the stand-in checks nothing).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { ModuleId = moduleId; }
        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Data.Enums.SubSystemNm
{
    public enum SubSystem { Bootstraper }
}

namespace Resto.Front.Api.BindingAttributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BindingConfigAttribute : Attribute
    {
        public BindingConfigAttribute(Data.Enums.SubSystemNm.SubSystem subSystem) { SubSystem = subSystem; }
        public Data.Enums.SubSystemNm.SubSystem SubSystem { get; }
    }
}

namespace Resto.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
        Guid Id { get; }
        int Number { get; }
    }

    public class CashRegisterChequeExtensions { }
}

namespace Resto.Front.Api.Data.Device.Results
{
    public class PostResult { public bool Success { get; set; } = true; }

    public class BeforeDoChequeActionResult
    {
        public List<Document> BeforeCheque { get; set; }
        public List<Document> AfterCheque { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid OrderId { get; set; }
        public int OrderNumber { get; set; }
        public bool IsRefund { get; set; }
        public bool IsCancellation { get; set; }
        public decimal ResultSum { get; set; }
        public DateTime OperationTime { get; set; }
        public DateTime OpenTime { get; set; }
        public string OfdEmail { get; set; }
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
        public List<ChequePayment> CashPayments { get; set; } = new List<ChequePayment>();
        public List<ChequePayment> CardPayments { get; set; } = new List<ChequePayment>();
    }

    public class ChequeSale
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Price { get; set; }
        public decimal? Sum { get; set; }
        public decimal? Vat { get; set; }
        public decimal? IncreaseSum { get; set; }
        public decimal? DiscountSum { get; set; }
        public string GuestName { get; set; }
    }

    public class ChequePayment
    {
        public string Name { get; set; }
        public decimal Sum { get; set; }
    }

    public class Ffd11CorrectionTask { }
}

namespace Resto.Front.Api.Data.Print
{
    public class Document { public XElement Markup { get; set; } }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser { Guid Id { get; } string Name { get; } }
    public interface IRole { string Name { get; } }
    public interface ICredentials { }
}

namespace Resto.Front.Api.Data.Common
{
    public class ExternalDataItem
    {
        public ExternalDataItem(string value, bool isPublic) { Value = value; IsPublic = isPublic; }
        public string Value { get; }
        public bool IsPublic { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        IReadOnlyDictionary<string, ExternalDataItem> ExternalData { get; }
    }

    public interface IPastOrder { Guid OrderId { get; } }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface ITerminalsGroup { Guid Id { get; } string Name { get; } }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentTypeKind { Cash, Card, Credit, Writeoff, Voucher, External }
    public interface IPaymentType { string Name { get; } PaymentTypeKind Kind { get; } }
}

namespace Resto.Front.Api.Data.View
{
    public enum NumericInputMode { Numeric, Decimal }

    public class ExtendedInputDialogSettings
    {
        public bool EnableBarcode { get; set; }
        public bool EnableCardSlider { get; set; }
        public bool EnablePhone { get; set; }
        public NumericInputMode NumericInputMode { get; set; }
        public string TabTitleNumericString { get; set; }
    }

    public interface IInputDialogResult { }

    public class StringInputDialogResult : IInputDialogResult
    {
        public StringInputDialogResult(string result) { Result = result; }
        public string Result { get; }
    }
}

namespace Resto.Front.Api.Devices
{
    public interface IChequeTaskProcessor
    {
        bool IsPrimary { get; }
        BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
        void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager);
        void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
        void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager);
        void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager);
        void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
        void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, ICashRegisterInfo device, IViewManager viewManager);
        void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager);
        void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.Editors
{
    public interface IEditSession { void AddOrderExternalData(string key, ExternalDataItem item, IOrder order); }
    public interface ISubmittedEntities { }
}

namespace Resto.Front.Api.Exceptions
{
    public class DeviceException : Exception { public DeviceException(string message) : base(message) { } }
    public class AuthenticationException : Exception { public AuthenticationException(string message) : base(message) { } }
    public class EntityAlreadyInUseException : Exception { public EntityAlreadyInUseException(string message) : base(message) { } }
    public class CannotCreateEntityException : Exception { public CannotCreateEntityException(string message) : base(message) { } }
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message, bool canRetry) : base(message) { CanRetry = canRetry; }
        public bool CanRetry { get; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IScreen { string Name { get; } }
    public interface IReceiptPrinter { bool Print(Document document); }

    public interface IViewManager
    {
        T ShowChooserPopup<T>(string title, IList<T> items, Func<T, string> textSelector) where T : class;
        void ShowOkPopup(string title, string message);
        void ShowErrorPopup(string message);
        void ShowErrorPopup(string title, string message);
        IInputDialogResult ShowExtendedInputDialog(string title, string hint, ExtendedInputDialogSettings settings, object initialValue);
    }
}

namespace Resto.Front.Api.Extensions { public static class ApiNamespace { } }
namespace Resto.Front.Api.Serialization { public static class ApiNamespace { } }
