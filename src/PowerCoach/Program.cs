using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using Microsoft.IdentityModel.Tokens;
using PowerCoach.Models;
using PowerCoach.Service;
using PowerCoach.Services;
using Stripe;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;

builder.Services.AddControllersWithViews()
    .AddRazorOptions(o =>
    {
        // AccountController's pages live in Views/User, ChangePassword in Views/Auth.
        o.ViewLocationFormats.Add("/Views/User/{0}.cshtml");
        o.ViewLocationFormats.Add("/Views/Auth/{0}.cshtml");
    });
builder.Services.AddDbContext<PowerCoachDbContext>(o => o.UseNpgsql(config.GetConnectionString("DefaultConnection")));
builder.Services.Configure<SmtpSettings>(config.GetSection("Smtp"));
builder.Services.AddScoped<IEmailService, EmailService>();
builder.Services.AddScoped<StripeService>();
builder.Services.AddScoped<ExerciseHistoryService>();
builder.Services.AddScoped<LeaderboardService>();
builder.Services.AddScoped<UserAuthService>();
builder.Services.AddScoped<ClientService>();
builder.Services.AddSession();
builder.Services.AddSignalR();

builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(o =>
    {
        o.MapInboundClaims = false;
        o.TokenValidationParameters = new TokenValidationParameters
        {
            ValidIssuer = config["Jwt:Issuer"],
            ValidAudience = config["Jwt:Audience"],
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["Jwt:Key"])),
            NameClaimType = ClaimTypes.Name,
            RoleClaimType = ClaimTypes.Role
        };
        o.Events = new JwtBearerEvents
        {
            OnMessageReceived = c => { c.Token = c.Request.Cookies["jwt"]; return Task.CompletedTask; },
            OnChallenge = c =>
            {
                c.HandleResponse();
                c.Response.Redirect("/Auth/Login?ReturnUrl=" + Uri.EscapeDataString(c.Request.Path + c.Request.QueryString));
                return Task.CompletedTask;
            }
        };
    });

// Stripe.net is pointed at the API base from configuration (the stand-in in stubs/ on this machine).
StripeConfiguration.ApiKey = config["Stripe:SecretKey"];
StripeConfiguration.StripeClient = new StripeClient(config["Stripe:SecretKey"], apiBase: config["Stripe:ApiBase"]);

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var db = scope.ServiceProvider.GetRequiredService<PowerCoachDbContext>();
    db.Database.EnsureCreated();
    var admin = config.GetSection("Admin");
    if (!string.IsNullOrEmpty(admin["Password"]) && !db.Users.Any(u => u.Role == UserRole.Admin))
    {
        db.Users.Add(new User
        {
            Id = Guid.NewGuid(),
            Username = admin["Username"],
            Email = admin["Email"],
            PasswordHash = BCrypt.Net.BCrypt.HashPassword(admin["Password"]),
            Role = UserRole.Admin,
            EmailConfirmed = true
        });
        db.SaveChanges();
    }
}

if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Home/Index");
}
app.UseStaticFiles();
app.UseRouting();
app.UseSession();
app.UseAuthentication();
app.UseAuthorization();

app.MapHub<ChatHub>("/chatHub");
app.MapControllerRoute(name: "default", pattern: "{controller=Home}/{action=Index}/{id?}");

app.Run();

public partial class Program { }
