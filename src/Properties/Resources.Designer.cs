namespace Lantevan.LocalSignTray.Properties {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс был автоматически создан средством StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Lantevan.LocalSignTray.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурсов со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавлен/обновлен сайт &apos;{0}&apos;. Разрешенные протоколы: {1}. Определения тегов XML из /request/response тегов: {2}..
        /// </summary>
        public static string AllowedHostsLogInfoTemplate {
            get {
                return ResourceManager.GetString("AllowedHostsLogInfoTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запуск приложения с именем &apos;{0}&apos; уже выполнялся.
        /// </summary>
        public static string ApplicationAlreadyStarted {
            get {
                return ResourceManager.GetString("ApplicationAlreadyStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сертификат по умолчанию сброшен.
        /// </summary>
        public static string DefaultCertificateCleared {
            get {
                return ResourceManager.GetString("DefaultCertificateCleared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сертификат по умолчанию изменён.
        /// </summary>
        public static string DefaultCertificateSelected {
            get {
                return ResourceManager.GetString("DefaultCertificateSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выход.
        /// </summary>
        public static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Локальный сервер подписи.
        /// </summary>
        public static string LocalSignServiceName {
            get {
                return ResourceManager.GetString("LocalSignServiceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сбросить сертификат по умолчанию.
        /// </summary>
        public static string ResetDefaultCertificate {
            get {
                return ResourceManager.GetString("ResetDefaultCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сертификат по умолчанию....
        /// </summary>
        public static string SelectDefaultCertificate {
            get {
                return ResourceManager.GetString("SelectDefaultCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Показать последнюю мин.
        /// </summary>
        public static string ShowLastToolTip {
            get {
                return ResourceManager.GetString("ShowLastToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запущен ViPNetLocalSignServie на {0}.
        /// </summary>
        public static string StartedViPNetLocalSignServie {
            get {
                return ResourceManager.GetString("StartedViPNetLocalSignServie", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Произошла ошибка во время загрузки конфигурационного файла &apos;{0}&apos;. Записано сообщение &apos;{1}&apos;. Проверьте корректность XML структуры..
        /// </summary>
        public static string WebsitesConfigLoadingError {
            get {
                return ResourceManager.GetString("WebsitesConfigLoadingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Работаю.
        /// </summary>
        public static string Working {
            get {
                return ResourceManager.GetString("Working", resourceCulture);
            }
        }
    }
}
