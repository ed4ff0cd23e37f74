/*
 * Registers the service with the Windows installer. The process installer runs it under the
 * LocalSystem account, and the service installer sets automatic start along with its name, display
 * name and description.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace RENLEREN.VoucherPublisher.Service
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            ServiceProcessInstaller objProcessInstall = new ServiceProcessInstaller();
            ServiceInstaller objServiceInstall = new ServiceInstaller();

            objProcessInstall.Account = ServiceAccount.LocalSystem;
            objServiceInstall.StartType = ServiceStartMode.Automatic;
            // Same name that VoucherPublisherSVC sets in InitializeComponent; keep the two in
            // step.
            objServiceInstall.ServiceName = "RenlerenVoucherPublisher";
            objServiceInstall.DisplayName = "Serviço de publicação de protocolos escaneados RENLEREN";
            objServiceInstall.Description = "Serviço que move os compravantes escaneados de um diretório para o outro e marca os arquivos como processados no banco de dados.";
            Installers.Add(objProcessInstall);
            Installers.Add(objServiceInstall);
        }
    }
}
