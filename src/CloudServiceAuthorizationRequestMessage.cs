/*
 * A message asking to authorize a named cloud service for an email address. The receiver returns a
 * token through CallBack; when no callback was given, the token is dropped.
 */
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;
using System;

namespace Cyretra.Backup.Uil.MiBackup {
  public class CloudServiceAuthorizationRequestMessage : GenericMessage<string> {
    Action<string> _CallBack = null;
    public string CloudServiceName { get; private set; }
    public string Email { get; private set; }

    public CloudServiceAuthorizationRequestMessage(object initSender, string initMessageContent, string initEmail, string initCloudServiceName, Action<string> initCallBack)
				: base(initSender, initMessageContent) {
      CloudServiceName = initCloudServiceName;
      Email = initEmail;
      _CallBack = initCallBack;
		}

    public void CallBack(string valToken) { 
      if(_CallBack != null) { 
        _CallBack(valToken);
      }
    }
	}
}
