# Removes the installed Dalmenix MSIX package (Dalmenix_3.0.1) for the current user.
Get-AppxPackage -Name "*Dalmenix*" | Remove-AppxPackage
Write-Output "Dalmenix MSIX package removed."
