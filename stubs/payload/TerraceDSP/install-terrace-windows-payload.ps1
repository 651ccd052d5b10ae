# Stand-in for the product's Windows driver payload installer: there is no driver here, so it
# does the per-user copy alone and -AllowTestSignedDriver has nothing to act on.
param(
    [switch]$AllowTestSignedDriver,
    [switch]$ReplaceExisting
)

$installRoot = Join-Path ([Environment]::GetFolderPath('LocalApplicationData')) 'TerraceDSP'
if (Test-Path -LiteralPath $installRoot)
{
    if (-not $ReplaceExisting)
    {
        Write-Error "TerraceDSP is already installed at $installRoot; pass -ReplaceExisting."
        exit 1
    }
    Remove-Item -LiteralPath $installRoot -Recurse -Force
}
Copy-Item -LiteralPath $PSScriptRoot -Destination $installRoot -Recurse
Write-Output "TerraceDSP installed to $installRoot"
