/*
 * Sets the window resolution, then registers every service as a single shared instance: the server
 * config asset, the window controller, repository, app service and the three controllers.
 * UpdateController receives the two scene views as constructor arguments. Binding
 * CheckingController with its interfaces makes Zenject call its Initialize, which starts the
 * version check.
 */
using Controllers;
using Controllers.Native;
using Interfaces.Native;
using SyneLix;
using UnityEngine;
using Views;
using Zenject;
using Screen = UnityEngine.Screen;

namespace DI.Installers
{
    public class MainInstaller : MonoInstaller
    {
        [SerializeField] private ServerConfig _serverConfig;
        [SerializeField] private MainView _mainView;
        [SerializeField] private UpdateView _updateView;
        
        public override void InstallBindings()
        {
            SetResolution();

            Container.BindInstance(_serverConfig).AsSingle();
            Container.Bind<IWindowController>().To<WindowController>().AsSingle();
            
            Container.BindInterfacesAndSelfTo<Repository>().AsSingle();
            Container.BindInterfacesAndSelfTo<AppService>().AsSingle();
            
            Container.BindInterfacesAndSelfTo<CheckingController>().AsSingle();
            Container.BindInterfacesAndSelfTo<UpdateController>().AsSingle().WithArguments(_mainView, _updateView);
            Container.BindInterfacesAndSelfTo<LaunchController>().AsSingle();
        }
        private void SetResolution()
        {
            // Fixed to true, so the resolution is always 1920x1200.
            bool isRetinaResolution = true; 
            int width = 1920;
            int height = isRetinaResolution ? 1200 : 1080;

            Screen.SetResolution(width, height, Screen.fullScreenMode);
        }
    }
}
