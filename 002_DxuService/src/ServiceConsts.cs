/*
 * Holds the registry key, value name and default UDP port that the service and listener share.
 */
using System;

namespace DxuService
{
    class ServiceConsts
    {
        public const String REG_BASE = @"SOFTWARE\Velrara\DXU";
        public const String REG_SERVICE_PORT = "ServicePort";
        public const int SERVICE_PORT = 3454;
    }
}
