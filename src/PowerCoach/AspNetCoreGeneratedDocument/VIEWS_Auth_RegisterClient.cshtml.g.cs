#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Auth/RegisterClient.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_Auth_RegisterClient : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<PowerCoach.Models.UserRegistrationModel>
    {
        #line hidden
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (1,8)-(5,10) "Views/Auth/RegisterClient.cshtml"
   
    ViewData["Title"] = "Create Account";
    ViewData["ShowSidebar"] = false;
    Layout = "~/Views/Shared/_LandingLayout.cshtml";

#line default
#line hidden
#nullable disable

#nullable restore
#line (7,10)-(9,3) "Views/Auth/RegisterClient.cshtml"
var allianceTeams = ViewData["AllianceTeams"] as List<string> ?? new() { "TestTeam" };


#line default
#line hidden
#nullable disable
            BeginContext(256, 10, true);
            WriteLiteral("\r\n<style>\r\n");
            EndContext();
            BeginContext(366, 1734, true);
            WriteLiteral(@"    .auth-header {
        background: #fff;
        border-bottom: 1px solid var(--border-color);
        padding: 12px 0;
        margin-bottom: 40px;
    }
    .dark .auth-header {
        background: rgba(15, 23, 42, 0.85);
        border-bottom-color: var(--border-color);
    }
    .auth-header-logo {
        display: flex;
        align-items: center;
        gap: 0.5rem;
        font-size: 1.25rem;
        font-weight: 700;
        color: var(--gray-800);
        text-decoration: none;
    }
    .dark .auth-header-logo {
        color: #f1f5f9;
    }
    .auth-header-logo span { color: var(--primary-color); }
    .auth-card {
        max-width: 440px;
        margin: 0 auto;
        padding: 32px 28px;
        background: #fff;
        border-radius: 12px;
        box-shadow: var(--admin-shadow-lg);
        border: 1px solid var(--border-color);
    }
    .dark .auth-card {
        background: #1e293b;
        border-color: var(--border-color);
    }
    .auth-title {
        font-size: 1.5rem;
        font-weight: 700;
        color: var(--gray-800");
            WriteLiteral(@");
        text-align: center;
        margin-bottom: 4px;
    }
    .dark .auth-title {
        color: #e2e8f0;
    }
    .auth-subtitle {
        text-align: center;
        color: var(--gray-600);
        font-size: 0.9rem;
        margin-bottom: 28px;
    }
    .dark .auth-subtitle {
        color: #94a3b8;
    }
    .auth-link {
        color: var(--accent-indigo);
        text-decoration: none;
        font-weight: 600;
    }
    .auth-link:hover { text-decoration: underline; }
    .auth-divider {
        text-align: center;
        color: var(--gray-500);
        font-size: 0.8rem;
        margin: 20px 0;
    }
    .dark .auth-divider {
        color: #64748b;
    }
    .text-danger { font-size: 0.8rem; color: var(--danger-color); }
</style>

");
            EndContext();
            BeginContext(2101, 536, true);
            WriteLiteral(@"<div class=""auth-header"">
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
    <h1 class=""auth-title"">Create Your Account</h1>
    <p class=""auth-subtitle"">Join Power Coach to manage your training</p>

    <form asp-action=""RegisterClient"" asp-controller=""Auth"" method=""post"" novalidate>
        <div asp-validation-summary=""ModelOnly"" class=""alert alert-danger"" role=""alert""></div>


        <div class=""mb-14"">
            <label class=""form-label"">Choose your team:</label>
            <div class=""d-flex flex-wrap gap-2"">
");
            EndContext();
#nullable restore
#line (120, 14)-(125, 14) "Views/Auth/RegisterClient.cshtml"
 foreach (var teamName in allianceTeams)
{

#line default
#line hidden
#nullable disable
            BeginContext(2731, 20, true);
            WriteLiteral("                <div class=\"team-card-selectable\" onclick=\"selectTeam(this.textContent, this)\">");
            EndContext();
            BeginContext(2752, 11, false);
#nullable restore
#line (122, 22)-(122, 33) "Views/Auth/RegisterClient.cshtml"
Write(teamName);

#line default
#line hidden
#nullable disable
            EndContext();
            BeginContext(2763, 5, true);
            WriteLiteral("</div>");
            EndContext();
#nullable restore
#line 123 "Views/Auth/RegisterClient.cshtml"
          }

#line default
#line hidden
#nullable disable
            BeginContext(2777, 670, true);
            WriteLiteral(@"                <input type=""hidden"" id=""selectedTeam"" name=""SelectedTeam"" value="""" />
            </div>
        </div>

        <div class=""mb-3"">
            <label asp-for=""FirstName"" class=""form-label""></label>
            <input asp-for=""FirstName"" class=""form-control"" placeholder=""John"" />
            <span asp-validation-for=""FirstName"" class=""text-danger""></span>
        </div>

        <div class=""mb-3"">
            <label asp-for=""LastName"" class=""form-label""></label>
            <input asp-for=""LastName"" class=""form-control"" placeholder=""Doe"" />
            <span asp-validation-for=""LastName"" class=""text-danger""></span>
        </div>

        <div class=""mb-3"">
            <label asp-for=""Email"" class=""form-label""></label>
            <input asp-for=""Email"" class=""form-control"" placeholder=""you@example.com"" />
            <span asp-validation-for=""Email"" class=""text-danger""></span>
        ");
            EndContext();
            BeginContext(3448, 810, true);
            WriteLiteral(@"</div>

        <div class=""mb-3"">
            <label asp-for=""Password"" class=""form-label""></label>
            <input asp-for=""Password"" type=""password"" class=""form-control"" placeholder=""At least 8 characters"" />
            <span asp-validation-for=""Password"" class=""text-danger""></span>
        </div>

        <div class=""mb-4"">
            <label asp-for=""ConfirmPassword"" class=""form-label""></label>
            <input asp-for=""ConfirmPassword"" type=""password"" class=""form-control"" placeholder=""Repeat your password"" />
            <span asp-validation-for=""ConfirmPassword"" class=""text-danger""></span>
        </div>

        <button type=""submit"" class=""btn btn-primary w-100 py-2"">Create Account</button>
    </form>

    <div class=""auth-divider"">or</div>

    <p class=""text-center mb-0"">
        Already have an account?
        <a href=""");
            EndContext();
            BeginContext(4259, 20, false);
#nullable restore
#line (160, 18)-(160, 38) "Views/Auth/RegisterClient.cshtml"
Write(Url.Action("Login"));

#line default
#line hidden
#nullable disable
            EndContext();
            BeginContext(4279, 875, true);
            WriteLiteral(@""" class=""auth-link"">Sign in</a>
    </p>
</div>

<script>
    function selectTeam(name, btn) {
        document.getElementById('selectedTeam').value = name;
        document.querySelectorAll('.team-card-selectable').forEach(function(el) {
            el.style.borderColor = 'var(--border-color)';
            el.style.background = '#f8fafc';
            var icon = el.querySelector('.selected-icon');
            if (icon) icon.classList.add('d-none');
        });
        btn.style.borderColor = 'var(--primary-color)';
        btn.style.background = 'rgba(var(--primary-rgb), 0.05)';
        var icon = btn.querySelector('.selected-icon');
        if (icon) icon.classList.remove('d-none');
    }

    document.querySelector('form').addEventListener('submit', function(e) {
        var team = document.getElementById('selectedTeam').value;
        if (!team) {
            e.preventDefault();
            alert('Please select a team to continue.');
        }
    });
</script>

");
            EndContext();
#nullable restore
#line (191, 16)-(191, 57) "Views/Auth/RegisterClient.cshtml"
Write(Html.Partial("_ValidationScriptsPartial"));

#line default
#line hidden
#nullable disable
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<PowerCoach.Models.UserRegistrationModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
