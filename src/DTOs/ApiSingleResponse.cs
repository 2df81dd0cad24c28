/*
 * Response envelope with the same fields as ApiResponse but only a failure factory, so any success
 * instance must be built by setting its properties.
 */
using System;
using System.Collections.Generic;

namespace ObvoTix.DTOs
{
    public class ApiSingleResponse<T>
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public T? Data { get; set; }
        public List<string>? Errors { get; set; }
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Errors and Timestamp are left unset here as well.
        /// </summary>
        public static ApiSingleResponse<T> Fail(string message)
        {
            return new ApiSingleResponse<T> { Success = false, Message = message, Data = default };
        }
    }
}
