/*
 * Opens a UniWebView on a test page when the object wakes and shows it once loading finishes. It
 * hides the view when the page sends a message whose path is "close".
 */
using UnityEngine;

public class WebviewSample : MonoBehaviour {

	UniWebView _webView;


	// Use this for initialization
	void Start() {
	}
	
	// Update is called once per frame
	void Update() {
	}

	void Awake() {
		if (_webView == null) {
			_webView = this.gameObject.AddComponent<UniWebView>();
			_webView.OnReceivedMessage += OnReceivedMessage;
		}
		_webView.url = "http://webview-test.example/account/";
        _webView.loadOnStart = true;
        _webView.autoShowWhenLoadComplete = true;
	}
	
	void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) {
		// Messages with any other path are ignored.
		if (message.path == "close") {
			webView.Hide();
			Debug.Log("hide");
		}
	}
}
