using System;
using Android.Runtime;

namespace NO.Nordicsemi.Android.Dfu.Internal.Scanner {

	// Metadata.xml XPath interface reference: path="/api/package[@name='no.nordicsemi.android.dfu.internal.scanner']/interface[@name='BootloaderScanner']"
	[global::Android.Runtime.Register ("no/nordicsemi/android/dfu/internal/scanner/BootloaderScanner", "", "NO.Nordicsemi.Android.Dfu.Internal.Scanner.IBootloaderScannerInvoker")]
	public interface IBootloaderScanner : global::Android.Runtime.IJavaObject {
		// Metadata.xml XPath method reference: path="/api/package[@name='no.nordicsemi.android.dfu.internal.scanner']/interface[@name='BootloaderScanner']/method[@name='searchFor' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("searchFor", "(Ljava/lang/String;)Ljava/lang/String;", "GetSearchFor_Ljava_lang_String_Handler:NO.Nordicsemi.Android.Dfu.Internal.Scanner.IBootloaderScannerInvoker, Zalrevel.Dfu")]
		string? SearchFor (string? p0);
	}
}
