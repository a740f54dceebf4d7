/*
 * Declares an empty public class with no members or behavior.
 */
using System.Configuration.Install;
using System.ServiceProcess;

public class ServiceSelfInstaller {
}
