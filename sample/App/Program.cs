/*
 * Writes Util.Name to the console, serialized as a JSON string.
 */
using Newtonsoft.Json;
using Microsoft.Win32;
using System;
using Core;

namespace App
{
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine(JsonConvert.SerializeObject(Util.Name));
        }
    }
}
