/*
 * Generic response envelope that holds a success flag, an optional message, a typed payload and an
 * error list, with static factories for success and failure; ApiResponseDTO adds no members.
 */
using System;
using System.Collections.Generic;

namespace ObvoTix.DTOs
{
    public class ApiResponse<T>
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public T? Data { get; set; }
        public List<string>? Errors { get; set; }
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Message falls back to an empty string rather than null; Errors and Timestamp are not
        /// set, so Timestamp stays default(DateTime).
        /// </summary>
        public static ApiResponse<T> Ok(T data, string message = "")
        {
            return new ApiResponse<T> { Success = true, Message = message, Data = data };
        }

        public static ApiResponse<T> Fail(string message)
        {
            // Data is set to default(T): null for reference types, zero-like for value types.
            return new ApiResponse<T> { Success = false, Message = message, Data = default };
        }
    }
}

namespace ObvoTix.DTOs
{
    /// <summary>
    /// The name the API clients use for the server's response envelope.
    /// </summary>
    public class ApiResponseDTO<T> : ApiResponse<T>
    {
    }
}
