/*
 * Loads a plugin assembly by file name and invokes its methods by name through reflection. Each
 * DynamicCaller creates its own named application domain and creates a DynamicController through
 * it. Each call runs through the chain controller, then module, then type wrapper, then
 * MethodInfo.Invoke. Every layer caches its lookups by name, so repeated calls reuse the loaded
 * assembly, the Type and the MethodInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace WhatWatchersWant.DynamicCall.DotNet {
    internal class DynamicCaller {
        static decimal Count = 0;
        AppDomain MyDomain;
        DynamicController MyController;
        public DynamicCaller() {
            // Count is static and pre-incremented, so each caller's domain gets a distinct
            // friendly name ending in 1, 2 and so on.
            MyDomain = AppDomain.CreateDomain(string.Format("{0} DynamicCaller {1}", AppDomain.CurrentDomain.FriendlyName, ++Count));
            MyController = (DynamicController)MyDomain.CreateInstanceFromAndUnwrap(typeof(DynamicController).Assembly.Location, typeof(DynamicController).FullName);
        }

        public DynamicModule LoadModule(string name) {
            return MyController.Load(name);
        }

        public object Call(string moduleName, string typeName, string methodName, object[] args) {
            return LoadModule(moduleName).Get(typeName).Call(methodName, args);
        }

        /// <summary>
        /// Same path as the static overload, but the method is invoked on the given instance.
        /// </summary>
        public object Call(string moduleName, string typeName, object instance, string methodName, params object[] args) {
            return LoadModule(moduleName).Get(typeName).Call(instance, methodName, args);
        }

        internal class DynamicMethod {
            Type Type;
            Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>();
            public DynamicMethod(Type type) {
                Type = type;
            }

            public object Call(string name, object[] args) {
                if (!Methods.ContainsKey(name)) {
                    // The method is found by name alone, not by argument types, and the result is
                    // cached on first use.
                    Methods[name] = Type.GetMethod(name);
                }
                // A null target makes Invoke call a static method.
                return Methods[name].Invoke(null, args);
            }

            public object Call(object instance, string name, object[] args) {
                if (!Methods.ContainsKey(name)) {
                    Methods[name] = Type.GetMethod(name);
                }
                return Methods[name].Invoke(instance, args);
            }
        }

        internal class DynamicModule {
            Assembly Module;
            Dictionary<string, DynamicMethod> Types = new Dictionary<string, DynamicMethod>();
            public DynamicModule(Assembly module) {
                Module = module;
            }

            public DynamicMethod Get(string name) {
                if (!Types.ContainsKey(name)) {
                    Types[name] = new DynamicMethod(Module.GetType(name));
                }
                return Types[name];
            }
        }

        [Serializable]
        internal class DynamicController {
            Dictionary<string, DynamicModule> Modules = new Dictionary<string, DynamicModule>();
            public DynamicController() { }

            public DynamicModule Load(string name) {
                if (!Modules.ContainsKey(name)) {
                    // Only the file name and extension of name are used, so "lib\Foo.dll" in a
                    // 64-bit process becomes "Foo.x64.dll" in the executable's directory.
                    var appendix = Environment.Is64BitProcess ? "x64" : "x86";
                    Modules[name] = new DynamicModule(Assembly.LoadFile(System.IO.Path.Combine(
                        System.IO.Path.GetDirectoryName(Application.ExecutablePath),
                        System.IO.Path.GetFileNameWithoutExtension(name) + "." + appendix + System.IO.Path.GetExtension(name))));
                }
                return Modules[name];
            }
        }
    }
}
