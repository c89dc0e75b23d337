#pragma warning disable 1591

global using global::System;
global using global::System.Collections.Generic;
global using global::System.IO;
global using global::System.Linq;
global using global::System.Net.Http;
global using global::System.Net.Http.Json;
global using global::System.Threading;
global using global::System.Threading.Tasks;
global using global::Microsoft.AspNetCore.Authorization;
global using global::Microsoft.AspNetCore.Components.Authorization;
global using global::Microsoft.AspNetCore.Components.Forms;
global using global::Microsoft.AspNetCore.Components.Routing;
global using global::Microsoft.AspNetCore.Components.Web;
global using global::Microsoft.AspNetCore.Components.Web.Virtualization;
global using global::Microsoft.AspNetCore.Components.WebAssembly.Http;
global using global::Microsoft.JSInterop;
global using LoginService;
global using LoginService.Shared;
