/*
 * Runs the voucher mover as a Windows service. OnStart loads the log flags, directories and
 * extensions from app settings into a MoveScanFile, then starts a worker thread that calls Start
 * on a fixed interval. OnStop uses the same fields to halt both, so it relies on OnStart having
 * run first.
 */
using RENLEREN.VoucherPublisher.Core;
using System;
using System.ComponentModel;
using System.Configuration;
using System.ServiceProcess;
using System.Threading;

namespace RENLEREN.VoucherPublisher.Service
{
    public class VoucherPublisherSVC : ServiceBase
    {
        MoveScanFile moveFiles;
        Thread thread;
        private IContainer components;

        public VoucherPublisherSVC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Começa a rodar após executar método OnStart
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // Convert.ToBoolean gives false for a missing key, so an absent flag turns that log
            // off.
            bool debugLog = Convert.ToBoolean(ConfigurationManager.AppSettings["DebugLog"]);
            bool errorLog = Convert.ToBoolean(ConfigurationManager.AppSettings["ErrorLog"]);
            bool sqlLog = Convert.ToBoolean(ConfigurationManager.AppSettings["SqlLog"]);

            moveFiles = new MoveScanFile(debugLog, sqlLog, errorLog);

            moveFiles.SourceDirectory = ConfigurationManager.AppSettings["sourceDirectory"];
            moveFiles.DestinyDirectory = ConfigurationManager.AppSettings["destinyDirectory"];
            if (ConfigurationManager.AppSettings["fileExtensions"] != null)
            {
                // The split keeps spaces, so "pdf, jpg" yields "pdf" and " jpg". Without the key,
                // FileExtensions is left as MoveScanFile has it.
                moveFiles.FileExtensions = ConfigurationManager.AppSettings["fileExtensions"].Split(',');
            }
            
            // The loop never returns, so it runs on its own thread and lets OnStart hand control
            // back to the service controller.
            thread = new Thread(StartService);
            thread.Start();
        }

        /// <summary>
        /// Ao termino do OnStart, para o serviço.
        /// </summary>
        protected override void OnStop()
        {
            // The mover is told to abort before its thread is killed.
            moveFiles.Abort();
            if (thread != null)
            {
                thread.Abort();
            }
        }

        /// <summary>
        /// Executa a movimentação dos arquivos de tempos em tempos.
        /// </summary>
        private void StartService()
        {
            // Read once, when the thread starts; a value of 5 sleeps 5 × 60000 = 300000 ms between
            // passes.
            int interval = Convert.ToInt32(ConfigurationManager.AppSettings["interval"]);
            while (true)
            {
                moveFiles.Start();
                //Executa em minutos
                Thread.Sleep(interval * 60000);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "RenlerenVoucherPublisher";
        }
    }
}
