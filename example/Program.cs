using Admin;
using Example;
using HtmlTagHelper;
using LordetixTechnologies.BloggerDotCore.Interface;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Stubs;
using System.IO;

var builder = WebApplication.CreateBuilder(args);
// DataFile is resolved against the content root; an absolute setting is kept as given.
var dataFile = Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["DataFile"]);

builder.Services.AddControllersWithViews();
builder.Services.AddMemoryCache();
builder.Services.AddScoped<IMemoryCacheData, MemoryCacheData>();
builder.Services.AddScoped<IWidgetMemoryCache, WidgetMemoryCache>();
builder.Services.AddScoped(_ => BlogData.Load(dataFile));
builder.Services.AddScoped<IAccountService>(services => new AccountService(services.GetRequiredService<BlogData>().Users));
builder.Services.AddScoped<IAdmin>(services => new AdminFiles(services.GetRequiredService<BlogData>().Files));
builder.Services.AddSingleton<LordetixTechnologies.BloggerDotCore.IConfiguration, BlogConfiguration>();

var app = builder.Build();
app.MapControllers();
app.Run();
