#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Auth/Login.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_Auth_Login : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<PowerCoach.Models.LoginModel>
    {
        #line hidden
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (1,8)-(2,46) "Views/Auth/Login.cshtml"
  
    Layout = "~/Views/Shared/_LandingLayout.cshtml";

#line default
#line hidden
#nullable disable
            BeginContext(53, 8, true);
            WriteLiteral("\r\n\r\n\r\n");
            EndContext();
#nullable restore
#line (4,8)-(9,1) "Views/Auth/Login.cshtml"
  
    ViewData["ShowSidebar"] = false;


#line default
#line hidden
#nullable disable
            BeginContext(196, 3, true);
            WriteLiteral("\r\n\r\n");
            EndContext();
#nullable restore
#line (10,13)-(67,12) "Views/Auth/Login.cshtml"
  
    var returnUrl = Context.Request.Query["ReturnUrl"].ToString();
    var isRelogin = !string.IsNullOrEmpty(returnUrl) && (returnUrl.Contains("Register") || returnUrl.Contains("Account"));

#line default
#line hidden
#nullable disable
            BeginContext(196, 1848, true);
            WriteLiteral(@"
<div class=""auth-header"">
    <a asp-controller=""Home"" asp-action=""Index"" class=""auth-header-logo"">
        <svg width=""40"" height=""40"" viewBox=""0 0 40 40"" xmlns=""http://www.w3.org/2000/svg"">
            <circle cx=""20"" cy=""20"" r=""20"" fill=""#1c7ed6""/>
            <path d=""M12 28V12h6c2.21 0 4 1.79 4 4s-1.79 4-4 4h-4v8h-2zm2-10h4c1.1 0 2-.9 2-2s-.9-2-2-2h-4v4z"" fill=""white""/>
            <path d=""M24 28h-4V12h4l6 8-6 8zm2-8l-3-4h-5v8h5l3-4z"" fill=""#1c7ed6""/>
        </svg>
        Power Coach
    </a>
</div>

<div class=""auth-card"">
    <h1 class=""auth-title"">Sign In</h1>
    <p class=""auth-subtitle"">Welcome back to Power Coach</p>

    <form asp-action=""Login"" asp-controller=""Auth"" method=""post"" novalidate>
        <input type=""hidden"" name=""ReturnUrl"" value=""");
            EndContext();
            BeginContext(2045, 9, false);
#nullable restore
#line (35, 24)-(35, 33) "Views/Auth/Login.cshtml"
Write(returnUrl);

#line default
#line hidden
#nullable disable
            EndContext();
            BeginContext(2054, 1100, true);
            WriteLiteral(@""" />

        <div asp-validation-summary=""ModelOnly"" class=""alert alert-danger"" role=""alert""></div>

        <div class=""mb-3"">
            <label asp-for=""Email"" class=""form-label""></label>
            <input asp-for=""Email"" class=""form-control"" placeholder=""you@example.com"" autocomplete=""email"" />
            <span asp-validation-for=""Email"" class=""text-danger""></span>
        </div>

        <div class=""mb-4"">
            <label asp-for=""Password"" class=""form-label""></label>
            <input asp-for=""Password"" type=""password"" class=""form-control"" placeholder=""Your password"" autocomplete=""current-password"" />
            <span asp-validation-for=""Password"" class=""text-danger""></span>
        </div>

        <div class=""d-flex justify-content-between align-items-center mb-3"">
            <div class=""form-check"">
                <input asp-for=""RememberMe"" type=""checkbox"" class=""form-check-input"" id=""rememberMe"" />
                <label class=""form-check-label"" for=""rememberMe""");
            EndContext();
            BeginContext(3155, 441, true);
            WriteLiteral(@">Remember me</label>
            </div>
            <a href=""#"" class=""auth-link"">Forgot password?</a>
        </div>

        <button type=""submit"" class=""btn btn-primary w-100 py-2"">Sign In</button>
    </form>

    <div class=""auth-divider"">or</div>

    <p class=""text-center mb-0"">
        Don't have an account?
        <a asp-controller=""Auth"" asp-action=""Register"" class=""auth-link"">Create one</a>
        ");
            EndContext();
#nullable restore
#line (64, 24)-(64, 51) "Views/Auth/Login.cshtml"
Write(Html.Raw(isRelogin ? "(re-auth)" : ""));

#line default
#line hidden
#nullable disable
            BeginContext(3637, 26, true);
            WriteLiteral("\r\n    </p>\r\n</div>\r\n\r\n");
            EndContext();
#nullable restore
#line (68, 16)-(68, 57) "Views/Auth/Login.cshtml"
Write(Html.Partial("_ValidationScriptsPartial"));

#line default
#line hidden
#nullable disable
            BeginContext(3701, 4, true);
            WriteLiteral("\r\n\r\n");
            EndContext();
            BeginContext(3707, 186, true);
            WriteLiteral("<style>\r\n    .auth-header { background: #fff; border-bottom: 1px solid var(--border-color); padding: 12px 0; margin-bottom: 40px; }\r\n    .auth-header-logo { display: flex; align-items: center; gap: 0.5rem; font-size: 1.25rem; font-weight: 700; color: var(--gray-800); text-decoration: none; }\r\n    .auth-header-logo span { color: var(--primary-color); }\r\n</style>\r\n");
            EndContext();
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<PowerCoach.Models.LoginModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
