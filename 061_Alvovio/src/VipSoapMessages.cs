// The messages of the VIP web service client (Valmebex/vipSoapInterfaceService.cs and the
// *CompletedEventArgs beside it), written from their callers: each operation's request and response
// type, the handler of its asynchronous completion, and the message fields TestVipCert reads and sets.
// They sit in the global namespace, as the *CompletedEventArgs that read them do.

/// <summary>
/// The fields every request and response message carries: the protocol version and the message id.
/// </summary>
[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public abstract class MessageAbstractType {
    public string Version { get; set; }
    public string Id { get; set; }
}

/// <summary>
/// A response's status: its reason code (all zero when the request succeeded) and message.
/// </summary>
[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class ResponseStatusType {
    public byte[] ReasonCode { get; set; }
    public string StatusMessage { get; set; }
}

/// <summary>
/// The delivery details a vendor is given for a one-time password.
/// </summary>
[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class DeliveryInfoForVendorType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class GetServerTimeResponseType : MessageAbstractType {
    public ResponseStatusType Status { get; set; }
    public System.DateTime Timestamp { get; set; }
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class GetServerTimeType : MessageAbstractType {
}

public delegate void GetServerTimeCompletedEventHandler(object sender, GetServerTimeCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class ActivateTokenType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class ActivateTokenResponseType : MessageAbstractType {
}

public delegate void ActivateTokenCompletedEventHandler(object sender, ActivateTokenCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class DeactivateTokenType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class DeactivateTokenResponseType : MessageAbstractType {
}

public delegate void DeactivateTokenCompletedEventHandler(object sender, DeactivateTokenCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class EnableTokenType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class EnableTokenResponseType : MessageAbstractType {
}

public delegate void EnableTokenCompletedEventHandler(object sender, EnableTokenCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class DisableTokenType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class DisableTokenResponseType : MessageAbstractType {
}

public delegate void DisableTokenCompletedEventHandler(object sender, DisableTokenCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class UnlockTokenType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class UnlockTokenResponseType : MessageAbstractType {
}

public delegate void UnlockTokenCompletedEventHandler(object sender, UnlockTokenCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class ValidateType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class ValidateResponseType : MessageAbstractType {
}

public delegate void ValidateCompletedEventHandler(object sender, ValidateCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class SynchronizeType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class SynchronizeResponseType : MessageAbstractType {
}

public delegate void SynchronizeCompletedEventHandler(object sender, SynchronizeCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class ValidateMultipleType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class ValidateMultipleResponseType : MessageAbstractType {
}

public delegate void ValidateMultipleCompletedEventHandler(object sender, ValidateMultipleCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class CheckOTPType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class CheckOTPResponseType : MessageAbstractType {
}

public delegate void CheckOTPCompletedEventHandler(object sender, CheckOTPCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class SetTemporaryPasswordType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class SetTemporaryPasswordResponseType : MessageAbstractType {
}

public delegate void SetTemporaryPasswordCompletedEventHandler(object sender, SetTemporaryPasswordCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class SetTemporaryPwdExpirationType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class SetTemporaryPwdExpirationResponseType : MessageAbstractType {
}

public delegate void SetTemporaryPwdExpirationCompletedEventHandler(object sender, SetTemporaryPwdExpirationCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class GetTemporaryPwdExpirationType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class GetTemporaryPwdExpirationResponseType : MessageAbstractType {
}

public delegate void GetTemporaryPwdExpirationCompletedEventHandler(object sender, GetTemporaryPwdExpirationCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class GetTokenInformationType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class GetTokenInformationResponseType : MessageAbstractType {
}

public delegate void GetTokenInformationCompletedEventHandler(object sender, GetTokenInformationCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class GetAdminCodeType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class GetAdminCodeResponseType : MessageAbstractType {
}

public delegate void GetAdminCodeCompletedEventHandler(object sender, GetAdminCodeCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class SendOTPType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class SendOTPResponseType : MessageAbstractType {
}

public delegate void SendOTPCompletedEventHandler(object sender, SendOTPCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class RegisterType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class RegisterResponseType : MessageAbstractType {
}

public delegate void RegisterCompletedEventHandler(object sender, RegisterCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class SendTemporaryPasswordType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class SendTemporaryPasswordResponseType : MessageAbstractType {
}

public delegate void SendTemporaryPasswordCompletedEventHandler(object sender, SendTemporaryPasswordCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class GenerateTemporaryPasswordType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class GenerateTemporaryPasswordResponseType : MessageAbstractType {
}

public delegate void GenerateTemporaryPasswordCompletedEventHandler(object sender, GenerateTemporaryPasswordCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class SubmitTxnVerificationType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class SubmitTxnVerificationResponseType : MessageAbstractType {
}

public delegate void SubmitTxnVerificationCompletedEventHandler(object sender, SubmitTxnVerificationCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class PollTxnVerificationType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class PollTxnVerificationResponseType : MessageAbstractType {
}

public delegate void PollTxnVerificationCompletedEventHandler(object sender, PollTxnVerificationCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class DeliverTxnOTPType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class DeliverTxnOTPResponseType : MessageAbstractType {
}

public delegate void DeliverTxnOTPCompletedEventHandler(object sender, DeliverTxnOTPCompletedEventArgs e);

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class VerifyTxnOTPType : MessageAbstractType {
}

[System.Xml.Serialization.XmlType(Namespace = "http://www.valmebex.com/2006/08/vipservice")]
public class VerifyTxnOTPResponseType : MessageAbstractType {
}

public delegate void VerifyTxnOTPCompletedEventHandler(object sender, VerifyTxnOTPCompletedEventArgs e);

public class GetServerTimeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

    private object[] results;

    internal GetServerTimeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(exception, cancelled, userState) {
        this.results = results;
    }

    public GetServerTimeResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((GetServerTimeResponseType)(this.results[0]));
        }
    }
}

public class RegisterCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

    private object[] results;

    internal RegisterCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(exception, cancelled, userState) {
        this.results = results;
    }

    public RegisterResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((RegisterResponseType)(this.results[0]));
        }
    }
}
